/*
 * Exports each scan to its own LAS or LAZ file through the engine's database export, with colour
 * included. The version and the compressed flag come from the subclass. When sampling is enabled,
 * a temporary sampled cloud is created first, exported instead of the scan, and disposed
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Multi.Las;

public abstract class ExportLasFormatBase : ExportScansMultiFileFormatBase
{
	protected SdeLasVersion LasVersion { get; }

	/// <summary>
	/// A new parameter object is built on each access, with the default unit, the chosen LAS
	/// version and colour export switched on.
	/// </summary>
	private LasExportParameters Settings => new LasExportParameters(default(SdeUnit))
	{
		LasVersion = LasVersion,
		ExportColor = true
	};

	protected ExportLasFormatBase(SdeLasVersion lasVersion, string localizationKey, bool compress)
		: base(localizationKey, compress ? ".laz" : ".las")
	{
		LasVersion = lasVersion;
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
			Database.ExportLas((IEnumerable<DbObject>)new DbObject[1] { item.DbObject }, filename, Settings, ProgressCallback, 0);
			return;
		}
		SpatialSamplingParameters sdeParameters = spatialSampling.GetSdeParameters();
		Logger.InfoFormat("Start sampling with resolution={0}m ...", sdeParameters.ResolutionInMeter);
		Cloud cloud = new Cloud(item.DbObject);
		// The sampling step gets an empty progress sink and a token that never cancels. Progress
		// and cancellation therefore apply only to the export that follows, through
		// ProgressCallback.
		using (TemporarySamplingCloudId temporarySamplingCloudId = TemporarySamplingCloudId.Create(Database, cloud, sdeParameters, new Progress<int>(), CancellationToken.None))
		{
			Logger.InfoFormat("Start export to '{0}'", filename);
			// The sampled cloud is exported inside the using block, before the temporary cloud is
			// disposed.
			Database.ExportLas((IEnumerable<DbObject>)new DbObject[1] { temporarySamplingCloudId.SampledCloud }, filename, Settings, ProgressCallback, 0);
		}
		Logger.Info("export finished");
	}
}
