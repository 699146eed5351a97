/*
 * Uncompressed LAS 1.4 export with the .las extension; all behaviour comes from
 * ExportLasFormatBase.
 */
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Multi.Las;

public sealed class ExportLas14Format : ExportLasFormatBase
{
	public ExportLas14Format()
		: base(SdeLasVersion.Las14, "FileFormats/Las14", compress: false)
	{
	}
}
