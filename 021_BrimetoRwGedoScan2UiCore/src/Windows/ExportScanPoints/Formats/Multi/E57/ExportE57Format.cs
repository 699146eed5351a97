/*
 * Exports each scan to its own E57 file through the engine's database export, with both colour and
 * intensity included. With sampling enabled, a temporary sampled cloud is exported instead of the
 * original and disposed once the file is written.
 */
using System;
using System.Threading;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Multi.E57;

public sealed class ExportE57Format : ExportScansMultiFileFormatBase
{
	/// <summary>
	/// Settings is rebuilt on every access, so each export gets a fresh parameter object.
	/// </summary>
	private static e57ExportParameters Settings => new e57ExportParameters
	{
		ExportColor = true,
		ExportIntensity = true
	};

	public ExportE57Format()
		: base("FileFormats/E57", ".e57")
	{
	}

	protected override void DoExportSingleItem(ExportItem item, string filename, SpatialSamplingOption spatialSampling)
	{
		if (item == null)
		{
			throw new ArgumentNullException("item");
		}
		if (filename == null)
		{
			throw new ArgumentNullException("filename");
		}
		if (spatialSampling == null)
		{
			throw new ArgumentNullException("spatialSampling");
		}
		if (!spatialSampling.ApplySpatialSampling)
		{
			// Without sampling, the scan object is exported directly, and ProgressCallback
			// provides progress and cancellation.
			Database.ExportE57(item.DbObject, filename, Settings, ProgressCallback, 0);
			return;
		}
		SpatialSamplingParameters sdeParameters = spatialSampling.GetSdeParameters();
		Logger.InfoFormat("Start sampling with resolution={0}m ...", sdeParameters.ResolutionInMeter);
		Cloud cloud = new Cloud(item.DbObject);
		// The sampling step uses its own empty progress sink and a token that never cancels. Only
		// the export that follows reports progress and can be stopped.
		using (TemporarySamplingCloudId temporarySamplingCloudId = TemporarySamplingCloudId.Create(Database, cloud, sdeParameters, new Progress<int>(), CancellationToken.None))
		{
			Logger.InfoFormat("Start export to '{0}'", filename);
			Database.ExportE57(temporarySamplingCloudId.SampledCloud, filename, Settings, ProgressCallback, 0);
		}
		Logger.Info("export finished");
	}
}
