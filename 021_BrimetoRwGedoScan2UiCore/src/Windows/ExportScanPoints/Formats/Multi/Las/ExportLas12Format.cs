/*
 * Uncompressed LAS 1.2 export with the .las extension; all behaviour comes from
 * ExportLasFormatBase.
 */
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Multi.Las;

public sealed class ExportLas12Format : ExportLasFormatBase
{
	public ExportLas12Format()
		: base(SdeLasVersion.Las12, "FileFormats/Las12", compress: false)
	{
	}
}
