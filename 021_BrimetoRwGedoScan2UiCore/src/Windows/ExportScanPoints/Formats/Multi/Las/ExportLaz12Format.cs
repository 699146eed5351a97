/*
 * Compressed LAS 1.2 export with the .laz extension; all behaviour comes from ExportLasFormatBase.
 */
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Multi.Las;

public sealed class ExportLaz12Format : ExportLasFormatBase
{
	public ExportLaz12Format()
		: base(SdeLasVersion.Las12, "FileFormats/Laz12", compress: true)
	{
	}
}
