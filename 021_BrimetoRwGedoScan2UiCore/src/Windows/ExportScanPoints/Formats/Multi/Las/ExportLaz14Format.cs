/*
 * Compressed LAS 1.4 export with the .laz extension; all behaviour comes from ExportLasFormatBase.
 */
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Multi.Las;

public sealed class ExportLaz14Format : ExportLasFormatBase
{
	public ExportLaz14Format()
		: base(SdeLasVersion.Las14, "FileFormats/Laz14", compress: true)
	{
	}
}
