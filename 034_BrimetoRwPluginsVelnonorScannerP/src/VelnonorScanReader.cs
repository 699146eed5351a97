/*
 * Finds VELNONOR scan folders, opens one scan at a time through the IQOPEN SDK and streams its points
 * as timestamped RawScanPoint values with 16-bit reflectance. Most context calls run on the
 * LazyDispatcher thread through DispatchAndWait. Callers use EnumerateScans, then LoadScan, then
 * the getters or EnumerateScanPoints, and finally dispose the returned context. All of these share
 * the single _context field, which SaveGetContext checks. The serial number and scanner type are
 * read lazily from the scan's attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Plugins.VelnonorScannerPlugin.Impl;
using Brimeto.Rw.Plugins.MetadataAttributes;
using Brimeto.Rw.Plugins.Models;
using Brimeto.Rw.Plugins.ScannerPlugins;
using VelnonorAttribute = Brimeto.Rw.Plugins.VelnonorScannerPlugin.Main.VelnonorAttribute;

namespace Brimeto.Rw.Plugins.VelnonorScannerPlugin
{
	[Export(typeof (IScanReader))]
	[ScanReaderMetadata(ScannerType.VELNONOR_Freestyle_Pout_ScanReader, FileExtension, 2)]
	public class VelnonorScanReader : VelnonorPluginManagement, IScanReader
	{
		public const string FileExtension = ".fls";
		/// <summary>
		/// The one open scan; LoadScan refuses to replace it while it is still live.
		/// </summary>
		VelnonorOpenContext _context = null;
		bool _hiResReflection;

		/// <summary>
		/// Filled by LoadAttributes; while the serial stays null, the Try getters load the
		/// attributes again.
		/// </summary>
		VelnonorAttribute _serialNoAttribute;
		VelnonorAttribute _scannerTypeAttribute;
		VelnonorAttribute _scannerRevisionAttribute;

		public override ScannerType Type
		{
			get { return ScannerType.VELNONOR_Freestyle_Pout_ScanReader; }
		}

		public IEnumerable<IRawScan> EnumerateScans(string path)
		{
			return EnumerateScans(path, null);
		}

		/// <summary>
		/// Because this is an iterator, the directory check only runs when enumeration starts. A
		/// match must be a folder such as Scan003.fls that holds a file of the same name; other
		/// folders are skipped, and results come sorted by name.
		/// </summary>
		public IEnumerable<IRawScan> EnumerateScans(string path, string filenamePrefix)
		{
			var root = new DirectoryInfo(path);
			if (!root.Exists)
			{
				throw new DirectoryNotFoundException(path);
			}

			// A null prefix matches every .fls folder, while the prefix "Scan" gives "Scan*.fls".
			var searchPattern = (filenamePrefix ?? string.Empty) + "*" + FileExtension;
			foreach (var sub in root.GetDirectories(searchPattern).OrderBy(o => o.Name))
			{
				var name = sub.Name;
				var fls = Path.Combine(sub.FullName, name);
				if (File.Exists(fls))
				{
					var index = GetScanFileIndex(name);
					var subFiles = sub.GetFiles("*", SearchOption.AllDirectories).Select(subFile => subFile.FullName).ToList();
					yield return new RawScan(root.FullName, fls, index, subFiles);
				}
			}
		}

		/// <summary>
		/// Reads the three digits before the last four characters: "Scan007.fls" has length 11, so
		/// Substring(4, 3) is "007" and the index is 7. A name shorter than seven characters logs
		/// an error and returns -1. A non-numeric part is logged and returns 0, the value TryParse
		/// leaves.
		/// </summary>
		static int GetScanFileIndex(string scanName)
		{
			var length = scanName.Length;
			if (length < 7)
			{
				var msg = string.Format("Invalid fls filename '{0}' with length = {1} < 7", scanName, length);
				Logger.LogAction(LogLevel.Error, msg);
				return -1;
			}

			var substr = scanName.Substring(length - 7, 3);
			int index;
			if (!int.TryParse(substr, out index))
			{
				var msg = string.Format("Invalid fls filename '{0}' with index '{1}'", scanName, substr);
				Logger.LogAction(LogLevel.Error, msg);
			}
			return index;
		}

		public IDisposable LoadScan(IRawScan scan)
		{
			return LoadScan(scan, false);
		}

		/// <summary>
		/// Only one scan may be open, so a live previous context makes this throw and the returned
		/// context must be disposed first. The context is built on the dispatcher thread, and this
		/// call blocks until it exists.
		/// </summary>
		public IDisposable LoadScan(IRawScan scan, bool hiResReflection)
		{
			if (null == scan)
				throw new ArgumentNullException(nameof(scan));

			if (!File.Exists(scan.FileName))
				throw new FileNotFoundException(scan.FileName);

			var lastContext = _context;
			if (lastContext != null && !lastContext.IsDisposed)
			{
				throw new InvalidOperationException("The old context was not disposed, yet");
			}

			var dispatcher = LazyDispatcher.Value;
			_context = dispatcher.DispatchAndWait(() => new VelnonorOpenContext(dispatcher, scan.FileName, hiResReflection));
			_hiResReflection = hiResReflection;
			_serialNoAttribute = null;
			_scannerTypeAttribute = null;
			_scannerRevisionAttribute = null;
			return _context;
		}

		public long[] GetTriggerTimes()
		{
			var dispatcher = LazyDispatcher.Value;
			return dispatcher.DispatchAndWait(() => SaveGetContext().GetTriggerTimes());
		}

		public long GetNumberScanPoints()
		{
			var dispatcher = LazyDispatcher.Value;
			return dispatcher.DispatchAndWait(()=>SaveGetContext().NumScanPoints);
		}

		public int GetNumberScanLines()
		{
			var dispatcher = LazyDispatcher.Value;
			// Each line joins two SDK columns, so 10000 columns and 4000 rows give 5000 lines of
			// 8000 points.
			return dispatcher.DispatchAndWait(() => SaveGetContext().Columns / 2);
		}

		public int GetNumberScanPointsPerLine()
		{
			var dispatcher = LazyDispatcher.Value;
			return dispatcher.DispatchAndWait(() => SaveGetContext().Rows * 2);
		}

		/// <summary>
		/// Needs a loaded scan, because LoadAttributes goes through SaveGetContext; returns false
		/// when the scan has no serial attribute.
		/// </summary>
		public bool TryGetSerialNo(out string serial)
		{
			if (null == _serialNoAttribute)
			{
				LoadAttributes();
			}

			if (null != _serialNoAttribute)
			{
				serial = _serialNoAttribute.Value;
				return true;
			}

			serial = null;
			return false;
		}

		public bool TryGetFirmwareVersion(out string firmwareVersion)
		{
			firmwareVersion = null;
			return false;
		}

		/// <summary>
		/// Type "X" with revision "2" gives "X, Revision 2"; without a type attribute it returns
		/// false even if a revision exists.
		/// </summary>
		public bool TryGetScannerType(out string scannerName)
		{
			if (null == _serialNoAttribute)
			{
				LoadAttributes();
			}

			if (null != _scannerTypeAttribute)
			{
				scannerName = _scannerTypeAttribute.Value;

				if (_scannerRevisionAttribute != null)
				{
					scannerName += ", Revision " + _scannerRevisionAttribute.Value;
				}

				return true;
			}

			scannerName = null;
			return false;
		}

		/// <summary>
		/// This is a lazy iterator, so the context check runs on the first MoveNext, and the loop
		/// keeps its own ctx and dispatcher. Each line is read in one dispatched call. Progress is
		/// logged once it rises at least ten percent above the last logged value.
		/// </summary>
		public IEnumerable<RawScanPoint> EnumerateScanPoints()
		{
			var ctx = SaveGetContext();
			var numScans = ctx.NumScans;
			var total = ctx.NumScanPoints;
			var hiRes = _hiResReflection;
			var dispatcher = LazyDispatcher.Value; // Do NOT use 'this' because 'this' can be disposed while iterating!

			Logger.Info("VELNONOR IQOPENLib Begin reading {0} scan points from {1} scans", total, numScans);

			var count = 0;
			var progress = 0;

			for (var scan = 0; scan < numScans; scan++)
			{
				// Per-iteration copies so each dispatched lambda reads its own indices.
				int scanIndexCopy = scan;
				int numCols = dispatcher.DispatchAndWait(() => ctx.GetScanNumCols(scanIndexCopy));
				int numRows = dispatcher.DispatchAndWait(() => ctx.GetScanNumRows(scanIndexCopy));

				// Fortunately, number of columns is twice the number of spin lines and
				// each line contains a nadir..zenith measurement twice (scanned upwards and downwards)
				var lines = numCols / 2;
				for (var line = 0; line < lines; line++)
				{
					int lineIndexCopy = line;
					var scanLine = dispatcher.DispatchAndWait(() =>
						GetScanLine(ctx, scanIndexCopy, lineIndexCopy, numCols, numRows, hiRes));

					foreach (var pt in scanLine)
					{
						yield return pt;
					}

					count += scanLine.Length;
					var percent = (int) (100.0*count/total);
					if (percent >= progress + 10)
					{
						progress = percent;
						Logger.Debug("loaded {0}% ({1}/{2})", progress, count, total);
					}
				}
			}
			Logger.Info("VELNONOR IQOPENLib End reading");
		}
		
		public override string ToString()
		{
			return "VELNONOR SDK";
		}

		/// <summary>
		/// Disposes a still-live context on the dispatcher thread before the base class cleans up.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				var context = _context;
				if (context != null && !context.IsDisposed)
				{
					Logger.Info("Disposing the VELNONOR scan reader");
					LazyDispatcher.Value.DispatchAndWait(context.Dispose);
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Throws InvalidOperationException before any LoadScan and ObjectDisposedException once
		/// the context has been disposed.
		/// </summary>
		VelnonorOpenContext SaveGetContext()
		{
			var context = _context;
			if (context == null)
			{
				throw new InvalidOperationException("invalid context. LoadScans first!");
			}
			if (context.IsDisposed)
			{
				throw new ObjectDisposedException(nameof(VelnonorOpenContext), "The LoadScans context has already been disposed.");
			}
			return context;
		}

		static RawScanPoint[] GetScanLine(VelnonorOpenContext ctx, int scan, int line, int numCols, int numRows, bool hiRes)
		{
			var result = new RawScanPoint[numRows*2];
			var index = 0;

			var part = line;
			var validHorizontalAngles = ctx.HorizontalAngleIsValid;

			double[] coords;
			int[] refl;
			long tFirst, tLast;
			ctx.ReadScanLine(scan, part, numRows, out coords, out refl, out tFirst, out tLast);
			foreach (var pt in EnumerateScanPoints(line, coords, refl, tFirst, tLast, numRows, hiRes, validHorizontalAngles))
			{
				result[index++] = pt;
			}
			if (tFirst < 0 || tLast < 0 || tFirst == tLast)
			{
				Logger.Warning("ScanLine[{0}] has invalid timestamps {1} -> {2} in 1st half ({3} valid / {4} points)",
					part, tFirst, tLast, result.Count(c => c.IsValid), numRows);
			}


			part = numCols/2 + line;
			ctx.ReadScanLine(scan, part, numRows, out coords, out refl, out tFirst, out tLast);
			foreach (var pt in EnumerateScanPoints(line, coords, refl, tFirst, tLast, numRows, hiRes, validHorizontalAngles))
			{
				result[index++] = pt;
			}
			if (tFirst < 0 || tLast < 0 || tFirst == tLast)
			{
				Logger.Warning("ScanLine[{0}] has invalid timestamps {1} -> {2} in 2nd half ({3} valid / {4} points)",
					part, tFirst, tLast, result.Skip(numRows).Count(c => c.IsValid), numRows);
			}

			return result;
		}

		/// <summary>
		/// Picks the reflectance conversion and the axis mapping once per column, not per point.
		/// Timestamps are interpolated linearly from tFirst to tLast across the rows, and rows are
		/// always emitted in rising time order.
		/// </summary>
		static IEnumerable<RawScanPoint> EnumerateScanPoints(
			int scanLine, double[] coords, int[] refl, long tFirst, long tLast, int numRows, bool hiResReflection, bool validHorizontalAngles)
		{
			Func<int, ushort> getReflectionFunc;
			if (hiResReflection)
			{
				getReflectionFunc = GetReflectionFrom11Bit;
			}
			else
			{
				getReflectionFunc = GetReflectionFrom8Bit;
			}

			Func<long, int, ushort, double[], int, RawScanPoint> getPointFunc;
			if (validHorizontalAngles)
			{
				getPointFunc = CreatePointFromRawData;
			}
			else
			{
				getPointFunc = CreatePointFromRawDataWithInvalidHorizontalAngles;
			}

			if (tFirst < tLast)
			{
				// ascending timestamps
				var tDelta = tLast - tFirst;
				for (var row = 0; row < numRows; row++)
				{
					var reflection = getReflectionFunc(refl[row]);

					// For example, 4 rows running from 400 to 1000 get 400, 600, 800 and 1000.
					var offset = row/(double) (numRows - 1);
					var timestamp = tFirst + (long) (tDelta*offset);

					// Coordinates are stored as x, y, z triples, so row r starts at index 3*r.
					yield return getPointFunc(timestamp, scanLine, reflection, coords, 3*row);
				}
			}
			else
			{
				// descending timestamps
				var tDelta = tFirst - tLast;
				// Walks the rows backwards so time still rises: with tFirst 1000, tLast 400 and 4
				// rows, row 3 is emitted at 400, up to row 0 at 1000.
				for (var row = numRows - 1; row >= 0; --row)
				{
					var reflection = getReflectionFunc(refl[row]);

					var offset = row/(double) (numRows - 1);
					var timestamp = tFirst - (long) (tDelta*offset);

					yield return getPointFunc(timestamp, scanLine, reflection, coords, 3*row);
				}
			}
		}

		/// <summary>
		/// Passes raw y as the first coordinate and negated raw x as the second; z is unchanged.
		/// </summary>
		static RawScanPoint CreatePointFromRawData(long timestamp, int scanLine, ushort reflection, double[] coords, int i)
		{
			// With the Velnonor XAxisOut == Top, YAxisOut == Left, and ZAxisOut == Back, the reading must be corrected 
			// by negating the x and swapping x and y

			var x = -coords[i];
			var y = coords[i + 1];
			var z = coords[i + 2];

			return new RawScanPoint(timestamp, scanLine, y, x, z, reflection);
		}

		/// <summary>
		/// Keeps the axis order but negates x and y.
		/// </summary>
		static RawScanPoint CreatePointFromRawDataWithInvalidHorizontalAngles(long timestamp, int scanLine, ushort reflection, double[] coords, int i)
		{
			// Horizontal angle values are invalid. Only x and y are negated here.

			var x = -coords[i];
			var y = -coords[i + 1];
			var z = coords[i + 2];

			return new RawScanPoint(timestamp, scanLine, x, y, z, reflection);
		}

		const ushort _InvalidReflection = 0x7ff << 5;

		/// <summary>
		/// Converts an 8 bit integer into a 16 bit reflection value
		/// </summary>
		static ushort GetReflectionFrom8Bit(int velnonor8BitReflection)
		{
			// Puts the value in the high byte, so 255 becomes 65280.
			return (ushort)(velnonor8BitReflection << 8);
		}
		/// <summary>
		/// Converts an 11 bit integer into a 16 bit reflection value
		/// </summary>
		static ushort GetReflectionFrom11Bit(int velnonor11BitReflection)
		{
			if (velnonor11BitReflection > 2047)
			{
				return _InvalidReflection;
			}
			// Moves the 11 bits to the top of 16, so 1024 becomes 32768.
			velnonor11BitReflection <<= 5;
			return (ushort)velnonor11BitReflection;
		}

		/// <summary>
		/// Makes one pass over the attributes and compares names ignoring case. ScannerSerNo always
		/// wins, ScannerID is used only while no serial has been seen, and the first ScannerType
		/// and ScannerRevision are kept.
		/// </summary>
		void LoadAttributes()
		{
			VelnonorAttribute serialNo = null;
			VelnonorAttribute revision = null;
			VelnonorAttribute type = null;
			foreach (var att in SaveGetContext().EnumerateAttributes())
			{
				if (att.Name.Equals("ScannerSerNo", StringComparison.OrdinalIgnoreCase))
				{
					serialNo = att;
				}
				else if (null == serialNo && att.Name.Equals("ScannerID", StringComparison.OrdinalIgnoreCase))
				{
					serialNo = att;
				}
				else if (null == type && att.Name.Equals("ScannerType", StringComparison.OrdinalIgnoreCase))
				{
					type = att;
				}
				else if (null == revision && att.Name.Equals("ScannerRevision", StringComparison.OrdinalIgnoreCase))
				{
					revision = att;
				}
			}

			_serialNoAttribute = serialNo;
			_scannerRevisionAttribute = revision;
			_scannerTypeAttribute = type;
		}
	}
}
