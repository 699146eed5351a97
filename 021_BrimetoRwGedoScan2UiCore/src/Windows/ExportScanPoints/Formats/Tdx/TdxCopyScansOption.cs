/*
 * Holds the TDX copy-scans checkbox, which is on by default, and notifies bindings whenever it
 * changes.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Options;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Tdx;

public sealed class TdxCopyScansOption : ViewModelBase, IExportScanOption
{
	private bool _copyScans = true;

	public bool CopyScans
	{
		get
		{
			return _copyScans;
		}
		set
		{
			_copyScans = value;
			OnPropertyChanged("CopyScans");
		}
	}
}
