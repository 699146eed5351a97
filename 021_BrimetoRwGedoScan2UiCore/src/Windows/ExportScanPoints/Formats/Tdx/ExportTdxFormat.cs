/*
 * Exports the selected scans as one TDX package, optionally copying the scan data along with it.
 * PrepareData keeps only items whose database object is a scan and orders them by measurement and
 * then scan name. It stores the result in TdxItems. Run then hands those items, the target file
 * and the CopyScans flag to TdxExport. PrepareData must therefore run before Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Brimeto.Rw.DataExchange;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Options;
using Brimeto.Sde;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Tdx;

public sealed class ExportTdxFormat : ExportScansFormatBase
{
	private readonly TdxCopyScansOption _tdxCopyScansOption;

	public override IExportScanOption[] Options { get; }

	public bool CopyScans => _tdxCopyScansOption.CopyScans;

	public TdxExportItem[]? TdxItems { get; private set; }

	/// <summary>
	/// The copy-scans checkbox is the only option this format offers, and it is exposed through
	/// Options.
	/// </summary>
	public ExportTdxFormat()
		: base("FileFormats/Tdx", ".tdx")
	{
		_tdxCopyScansOption = new TdxCopyScansOption();
		Options = new IExportScanOption[1] { _tdxCopyScansOption };
	}

	protected internal override bool PrepareData(Database db, ExportItem[] items, string filename0)
	{
		// The base class checks come first; if they fail, TdxItems is left unchanged.
		if (!base.PrepareData(db, items, filename0))
		{
			return false;
		}
		// Scan paths are resolved against the database directory of the current project, so a
		// project must be open.
		DirectoryInfo dbDir = new DirectoryInfo(GedoScan2Project.Current.DatabaseDirectory);
		TdxItems = (from o in EnumerateTdxExportItems(items, dbDir)
			orderby o.Measurement, o.ScanName
			select o).ToArray();
		// Returns false when none of the selected items is a scan, for example when the selection
		// holds only non-scan objects.
		return TdxItems.Length != 0;
	}

	private IEnumerable<TdxExportItem> EnumerateTdxExportItems(IEnumerable<ExportItem> items, DirectoryInfo dbDir)
	{
		foreach (ExportItem item in items)
		{
			if (item.DbObject is ScanId scanId)
			{
				yield return new TdxExportItem(item.ParentHeader, scanId, item.Name, dbDir);
			}
			else
			{
				// Items that are not scans are skipped with a warning and do not abort the export.
				Logger.Warn("'" + item.Name + "' is not a scan, cannot export to TDX");
			}
		}
	}

	public override void Run(IProgress<ProgressInfo> progressCallback, CancellationToken ct)
	{
		TdxExportItem[] tdxItems = TdxItems;
		// Covers Run being called without a successful PrepareData: nothing is exported and only
		// an error is logged.
		if (tdxItems == null || tdxItems.Length == 0)
		{
			Logger.Error("TDX Items empty! Export aborted.");
			return;
		}
		TdxExport tdxExport = new TdxExport(base.Filename0, tdxItems, CopyScans);
		// Turns TdxExport's integer percentages into ProgressInfo reports. Progress<T> invokes the
		// handler on the synchronization context captured here.
		IProgress<int> progress = new Progress<int>(delegate(int i)
		{
			progressCallback.Report(new ProgressInfo(i));
		});
		tdxExport.Export(progress, ct);
	}
}
