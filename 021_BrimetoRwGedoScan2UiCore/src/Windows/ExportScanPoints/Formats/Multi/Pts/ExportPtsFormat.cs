/*
 * Writes each scan to its own PTS text file, first thinning it to a sampled cloud when spatial
 * sampling is enabled. Points are streamed one at a time, each with a reflection value taken from
 * its colour or its luminance. Progress is reported every 1000 points, and a cancelled file is
 * deleted.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.IO.CsvFiles.PtsScanPoints;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Windows.ExportScanPoints.Formats.Multi.Pts;

public sealed class ExportPtsFormat : ExportScansMultiFileFormatBase
{
	public ExportPtsFormat()
		: base("FileFormats/Pts", ".pts")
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
		Cloud cloud = new Cloud(item.DbObject);
		if (!spatialSampling.ApplySpatialSampling)
		{
			WriteCloudToFile(cloud, filename);
			return;
		}
		SpatialSamplingParameters sdeParameters = spatialSampling.GetSdeParameters();
		using Cloud sampledCloud = new Cloud(cloud, sdeParameters, (ProgressionDelegate)null, 0);
		WriteCloudToFile(sampledCloud, filename);
	}

	private void WriteCloudToFile(Cloud cloud, string filename)
	{
		SdeCallbackResult sdeCallbackResult = SdeCallbackResult.Resume;
		// The writer is given the total point count up front, which its Progress value is derived
		// from.
		using (PtsWriter ptsWriter = new PtsWriter(filename, cloud.PointCount))
		{
			foreach (CustomFilterPoint item in cloud.EnumeratePointsSlow())
			{
				WritePoint(ptsWriter, item);
				// Reporting on every thousandth point limits the number of callbacks; for example,
				// 2500 points give reports at 1000 and 2000.
				if (ptsWriter.Count % 1000 == 0L)
				{
					sdeCallbackResult = ProgressCallback(ptsWriter.Progress, 0);
					if (sdeCallbackResult == SdeCallbackResult.Stop)
					{
						break;
					}
				}
			}
		}
		// The file is deleted only after the using block has disposed the writer, so no partial
		// PTS file from a cancelled export remains.
		if (sdeCallbackResult == SdeCallbackResult.Stop)
		{
			Logger.InfoFormat("Cancellation requested, deleting '{0}'", filename);
			File.Delete(filename);
		}
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	private static void WritePoint(PtsWriter w, CustomFilterPoint p)
	{
		byte r = p.R;
		byte g = p.G;
		byte b = p.B;
		// Points with any non-zero colour channel map their RGB through the default intensity
		// colour map to a reflection value.
		if (r + g + b > 0)
		{
			ushort reflection = IntensityColorMap.Default.RgbToReflection(r, g, b);
			w.WriteScanPoint(p.X, p.Y, p.Z, reflection);
		}
		else
		{
			// Uncoloured points move luminance into the high byte; for example, luminance 200
			// gives 51200.
			ushort reflection = (ushort)(p.Luminance << 8);
			w.WriteScanPoint(p.X, p.Y, p.Z, reflection);
		}
	}
}
