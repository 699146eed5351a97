/*
 * Base for formats that write one file per export item. Run walks ExportItems and FileNames in
 * parallel and gives each pair to the derived DoExportSingleItem together with the shared spatial
 * sampling option. Run also stores the progress sink, the cancellation token and the current item
 * index. ProgressCallback, which is handed to the export engine, needs that state to scale
 * per-file progress into overall progress and to return Stop once cancellation is requested. It is
 * only meaningful while Run is executing.
 */
using System;
using System.Threading;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Options;
using Brimeto.Sde;
using Brimeto.Rw.Wpf.Core.Windows.Progress;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Multi;

public abstract class ExportScansMultiFileFormatBase : ExportScansFormatBase
{
	private readonly SpatialSamplingOption _spatialSamplingOption;

	/// <summary>
	/// This field, the token and _index are set by Run and read by ProgressCallback during each
	/// item's export.
	/// </summary>
	private IProgress<ProgressInfo> _progressCallback;

	private CancellationToken _cancellationToken;

	private int _index;

	public override IExportScanOption[] Options { get; }

	protected ExportScansMultiFileFormatBase(string localizationKey, string fileExtension)
		: base(localizationKey, fileExtension)
	{
		_spatialSamplingOption = new SpatialSamplingOption();
		Options = new IExportScanOption[1] { _spatialSamplingOption };
	}

	public override void Run(IProgress<ProgressInfo> progressCallback, CancellationToken ct)
	{
		_progressCallback = progressCallback;
		_cancellationToken = ct;
		string[] fileNames = FileNames;
		for (int i = 0; i < base.ExportItems.Length; i++)
		{
			// Cancellation is checked before each file starts; a file already in progress is
			// stopped only through ProgressCallback returning Stop.
			if (ct.IsCancellationRequested)
			{
				return;
			}
			_index = i;
			// FileNames is assumed to have one entry per export item, at the same position.
			string filename = fileNames[i];
			ExportItem item = base.ExportItems[i];
			Logger.InfoFormat("Exporting {0} scan points to {1} ...", item.PointCount, filename);
			DoExportSingleItem(item, filename, _spatialSamplingOption);
		}
		Logger.Info("done");
	}

	protected abstract void DoExportSingleItem(ExportItem item, string filename, SpatialSamplingOption spatialSampling);

	protected SdeCallbackResult ProgressCallback(double percentage, nint userData)
	{
		int percentageInt = ComputeProgress(percentage);
		string name = base.ExportItems[_index].Name;
		// The percentage is reported before the cancellation check, so the last report still
		// arrives when the export is stopped.
		_progressCallback.Report(new ProgressInfo(name, percentageInt));
		if (_cancellationToken.IsCancellationRequested)
		{
			Logger.Info("Cancellation Request sent to SDE");
			return SdeCallbackResult.Stop;
		}
		return SdeCallbackResult.Resume;
	}

	private int ComputeProgress(double percentage)
	{
		int itemCount = base.ExportItems.Length;
		// Each item gets an equal share of the range 0 to 100. For example, with 4 items, index 1
		// and 50 percent, the result is 100/4 + 50/4 = 37.5, which Math.Round rounds to the even
		// value 38.
		return (int)Math.Round((double)(_index * 100) / itemCount + percentage / itemCount);
	}
}
