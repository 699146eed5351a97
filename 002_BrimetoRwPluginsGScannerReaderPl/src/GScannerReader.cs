/*
 * Finds recordings in session folders, opens one at a time and streams its decoded points.
 * EnumerateScans walks subfolders that hold a session file and yields one raw scan per indexed
 * .gsd file and device. LoadScan must run before the count, trigger, metadata and point methods:
 * it loads the session metadata and probes the first scan line to build a decoder. It stores the
 * reader, decoder and loaded file name in fields that the later calls share. Only one scan may be
 * open, so the returned reader must be disposed before the next LoadScan.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Plugins.GScannerReaderPlugin.Session;
using Brimeto.Rw.Plugins.MetadataAttributes;
using Brimeto.Rw.Plugins.Models;
using Brimeto.Rw.Plugins.ScannerPlugins;
using Brimeto.Rw.Scanning.PointStreamProtocol;

namespace Brimeto.Rw.Plugins.GScannerReaderPlugin
{
	[Export(typeof(IScanReader))]
	[ScanReaderMetadataAttribute(ScannerType.GScanner, GScannerReader.FileExtension, 2)]
	public sealed class GScannerReader : IScanReader, IScannerPluginManagement, IDisposable, IScanPointFilterSettings
	{
		public const string FileExtension = ".gsd";

		/// <summary>
		/// Buffer allocator handed to every scan line read; the line buffers are returned to the
		/// shared ArrayPool after use.
		/// </summary>
		private readonly Func<int, byte[]> _memoryAllocator = n => ArrayPool<byte>.Shared.Rent(n);

		private string _loadedScanFile;
		private byte _requestedDeviceId;

		/// <summary>
		/// Set by LoadScan and returned to the caller; while it is not disposed, another LoadScan
		/// throws.
		/// </summary>
		private PointStreamReader _reader;
		private IPointStreamDecoder _decoder;
		private int _numScanPointsPerLine;
		/// <summary>
		/// Kept across loads so LoadFor can reuse it when the session and device files are
		/// unchanged.
		/// </summary>
		private GScannerSessionMetadata _metadata;
		/// <summary>
		/// Running byte sum of the scan lines already streamed, reset to zero by each LoadScan.
		/// </summary>
		private int _checksum;

		public ScannerType Type => ScannerType.GScanner;

		public bool IsProperlyInstalled => true;

		public string InstalledVersion => typeof(GScannerReader).Assembly.GetName().Version.ToString();

		public bool Install() => true;

		public void EnsureProperlyInstalled()
		{
		}

		public IEnumerable<IRawScan> EnumerateScans(string path) => EnumerateScans(path, null);

		public IEnumerable<IRawScan> EnumerateScans(string path, string filenamePrefix)
		{
			var root = new DirectoryInfo(path);
			if (!root.Exists)
			{
				throw new DirectoryNotFoundException(path);
			}

			// A prefix gets a trailing wildcard unless it already has one: "scan" becomes "scan*",
			// "scan*" stays as it is, and no prefix matches every folder.
			var filter = filenamePrefix == null
				? "*"
				: filenamePrefix.EndsWith("*", StringComparison.OrdinalIgnoreCase)
					? filenamePrefix
					: filenamePrefix + "*";

			// Folders are visited in name order, and a folder without the session file yields
			// nothing.
			foreach (var scanDir in root.GetDirectories(filter).OrderBy(o => o.Name))
			{
				var sessionFile = new FileInfo(Path.Combine(scanDir.FullName, GScannerSessionMetadata.SessionFilename));
				var device0File = new FileInfo(Path.Combine(scanDir.FullName, "device0.txt"));
				var device1File = new FileInfo(Path.Combine(scanDir.FullName, "device1.txt"));
				if (sessionFile.Exists)
				{
					var logfile = new FileInfo(Path.Combine(scanDir.FullName, "firmware.log"));
					foreach (var scan in EnumerateScansForAllDevices(root, scanDir, device0File, device1File, sessionFile, logfile))
					{
						yield return scan;
					}
				}
			}
		}

		/// <summary>
		/// Device 0 scans come first; afterwards the session and log files are cleared so device 1
		/// scans do not list them again, while a folder with only device 1 gives them to device 1's
		/// first scan.
		/// </summary>
		private static IEnumerable<IRawScan> EnumerateScansForAllDevices(DirectoryInfo root, DirectoryInfo scanDir, FileInfo device0File, FileInfo device1File, FileInfo sessionFile, FileInfo logfile)
		{
			if (device0File.Exists)
			{
				foreach (var rawScan in EnumerateScansForDevice(scanDir, root, sessionFile, 0, device0File, logfile))
				{
					yield return rawScan;
				}
				logfile = null;
				sessionFile = null;
			}

			if (device1File.Exists)
			{
				foreach (var rawScan in EnumerateScansForDevice(scanDir, root, sessionFile, 1, device1File, logfile))
				{
					yield return rawScan;
				}
			}
		}

		/// <summary>
		/// Every .gsd file in the folder is listed for each device, in name order; names that do
		/// not give an index are skipped.
		/// </summary>
		private static IEnumerable<IRawScan> EnumerateScansForDevice(DirectoryInfo scanDir, DirectoryInfo root, FileInfo sessionFile, int deviceId, FileInfo deviceFile, FileInfo logfile)
		{
			foreach (var gsdFile in scanDir.EnumerateFiles("*" + FileExtension).OrderBy(o => o.Name))
			{
				if (TryGetScanFileIndex(gsdFile.Name, out var index))
				{
					var paths = new List<string>
					{
						gsdFile.FullName
					};
					// The extra files go only to the first indexed scan and are then nulled; the
					// log file is cleared even when it does not exist.
					if (sessionFile != null)
					{
						paths.Add(sessionFile.FullName);
						sessionFile = null;
					}

					if (deviceFile != null)
					{
						paths.Add(deviceFile.FullName);
						deviceFile = null;
					}

					if (logfile != null)
					{
						if (logfile.Exists)
						{
							paths.Add(logfile.FullName);
						}

						logfile = null;
					}

					yield return new RawScan(root.FullName, gsdFile.FullName, deviceId, index, paths);
				}
			}
		}

		/// <summary>
		/// Only 12-character names pass, and the five characters after the first three are the
		/// index, so "abc00042.gsd" gives 42; a wrong length gives -1 and false.
		/// </summary>
		private static bool TryGetScanFileIndex(string name, out int index)
		{
			// XXX_.gsd 00001.gsd
			if (name.Length != 12)
			{
				index = -1;
				return false;
			}

			return int.TryParse(name.Substring(3, 5), out index);
		}

		/// <summary>
		/// Optional predicate on a point's tag byte; returning true drops the point.
		/// </summary>
		public Func<byte, bool> Filter { get; set; }

		public IDisposable LoadScan(IRawScan scan)
		{
			if (_reader != null && !_reader.IsDisposed)
			{
				throw new InvalidOperationException("The previous scan was not disposed, yet");
			}

			// A null scan and a missing file both throw FileNotFoundException.
			var scanFile = scan?.FileName;
			if (scan == null || !File.Exists(scanFile))
			{
				throw new FileNotFoundException(scanFile);
			}

			// Cleared before anything can fail, so a failed load leaves no decoder from the
			// earlier scan.
			_decoder = null;
			_checksum = 0;

			Logger.Info("[GScanner] Open '{0}' #{1}", scan.Name, scan.DeviceId);

			_metadata = GScannerSessionMetadata.LoadFor(scan, _metadata);

			// Notes for future me:
			// .. the gsd files are being written slowly while the scan is running.
			// .. most (all?) decoders will most likely buffer lazy decoded points until the end and are likely to present
			//    the point stream out of order the scan is still running and the gsd file is being updated.
			
			var fileStream = new FileStream(scanFile, FileMode.Open, FileAccess.Read, FileShare.None, 256 << 10, FileOptions.SequentialScan);
			var reader = new PointStreamReader(fileStream);
			PointStreamScanLine line;
			IPointStreamDecoder decoder;
			try
			{
				// The first scan line is read only to create the decoder and learn the points per
				// line.
				line = reader.ReadScanLine(_memoryAllocator);
			}
			catch (Exception ex)
			{
				reader.Dispose(); // forces release of read lock
				
				// After a read failure the file's byte sum is compared with the session entry of
				// exactly this name. A mismatch throws CheckSumException wrapping the read error;
				// otherwise the original exception is rethrown. The reader must be disposed first
				// because both streams open the file with FileShare.None.
				var checksum = GetSimpleCheckSum(scanFile);
				var name = Path.GetFileName(scanFile);
				var sessionScanFile = _metadata.ScanFiles.FirstOrDefault(f => f.ScanFile == name);
				if (sessionScanFile != null && sessionScanFile.Checksum != 0 && checksum != sessionScanFile.Checksum)
				{
					throw new CheckSumException(sessionScanFile.Checksum, checksum, ex);
				}
				throw;
			}

			// A file with no readable line is rejected instead of being loaded without a decoder.
			if (line.IsEmpty)
			{
				reader.Dispose();
				throw new InvalidDataException("Failed to read any data");
			}

			try
			{
				decoder = line.CreateDecoder();
			}
			catch
			{
				reader.Dispose();
				throw;
			}
			_numScanPointsPerLine = line.Header.NbPoints;

			// The probe buffer goes back to the pool and the stream is rewound, so
			// EnumerateScanPoints starts again at the first line.
			ArrayPool<byte>.Shared.Return(line.Buffer);
			fileStream.Seek(0, SeekOrigin.Begin);

			// These fields are assigned only after every check has passed.
			_loadedScanFile = scanFile;
			_requestedDeviceId = (byte)scan.DeviceId;

			_decoder = decoder;
			_reader = reader;

			return _reader;
		}

		public IDisposable LoadScan(IRawScan scan, bool hiResReflection)
		{
			return LoadScan(scan);
		}

		public long[] GetTriggerTimes()
		{
			// Needs a prior LoadScan. Returns, in microseconds, this device's triggers listed
			// between the previous file line and this file's line, or an empty array when the file
			// is not listed.
			var sessionEntry = _metadata[_loadedScanFile];
			if (sessionEntry == null)
			{
				return Array.Empty<long>();
			}
			return sessionEntry.Triggers.Select(s => s.Timestamp).ToArray();
		}

		/// <summary>
		/// Assumes every line holds as many points as the first line read in LoadScan.
		/// </summary>
		public long GetNumberScanPoints() => (long)GetNumberScanLines() * GetNumberScanPointsPerLine();

		/// <summary>
		/// Zero when the file has no session entry or the entry has no count for the requested
		/// device.
		/// </summary>
		public int GetNumberScanLines() => _metadata[_loadedScanFile]?.NumScanLines(_requestedDeviceId) ?? 0;

		public int GetNumberScanPointsPerLine() => _numScanPointsPerLine;

		/// <summary>
		/// Each TryGet method returns false before any metadata is loaded, or when the value is
		/// missing or blank.
		/// </summary>
		public bool TryGetSerialNo(out string serial)
		{
			serial = _metadata?.ScannerSerialNo;
			return !string.IsNullOrWhiteSpace(serial);
		}

		public bool TryGetFirmwareVersion(out string firmwareVersion)
		{
			firmwareVersion = _metadata?.GedoFirmwareVersion;
			return !string.IsNullOrWhiteSpace(firmwareVersion);
		}

		public bool TryGetScannerType(out string scannerName)
		{
			scannerName = _metadata?.ScannerProductName;
			return !string.IsNullOrWhiteSpace(scannerName);
		}

		/// <summary>
		/// Needs a prior LoadScan. Reads the file line by line from the start and decodes each line
		/// lazily. Points that pass the filter are mapped to raw scan points.
		/// </summary>
		public IEnumerable<RawScanPoint> EnumerateScanPoints()
		{
			var last = default(RawScanPoint);
			// Points whose tag the filter drops are skipped, as are points without reflectance or
			// distance.
			_decoder.Filter = tags => !IsFiltered(tags);
			// decoders provides a new IEnumerator if called multiple times (future me: but beware when someone implements the .net iterator interface properly!)
			foreach (var scanLine in _reader.EnumerateScanLines(_memoryAllocator))
			{
				foreach (var point in _decoder.EnumerateScanPoints(scanLine))
				{
					yield return last = point;
				}
				scanLine.UpdateCheckSum(ref _checksum);
				// The buffer is returned only after the inner loop has consumed this line's
				// points.
				ArrayPool<byte>.Shared.Return(scanLine.Buffer);
			}
			// The running sum covers the whole file only once every line has been read.
			VerifyCheckSum();

			// workaround: TBC reads next scan line immediately
			if (last.X != 0 || last.Y != 0 || last.Z != 0)
			{
				// The zero point is added only when the last emitted point was off the origin; if
				// no point was emitted, last stays default and nothing is added.
				yield return default(RawScanPoint);
			}
		}

		/// <summary>
		/// Skipped when the file has no session entry or its checksum is 0, which the session
		/// parser stores when none was written; otherwise a mismatch throws.
		/// </summary>
		private void VerifyCheckSum()
		{
			// In the current file version (8) all data is stored in a single *.gsd file.
			// Consistency checks now only happen at the file level (EncryptionTags.CheckSum, a simple running sum over all bytes).
			var sessionEntry = _metadata[_loadedScanFile];
			if (sessionEntry == null || sessionEntry.Checksum == 0)
			{
				return;
			}

			if (_checksum != sessionEntry.Checksum)
			{
				throw new CheckSumException(sessionEntry.Checksum, _checksum);
			}
		}

		/// <summary>
		/// Tag 0 points are always kept, and so is every point when no filter is set; the property
		/// is read once into a local.
		/// </summary>
		private bool IsFiltered(byte tags)
		{
			var filter = Filter;

			// gsd files still contain filtered-out (seemingly noisy) points that originate from the firmware
			// (i.e. it's not something that is filtered later on)
			// The best we can do at this point is to filter out points that are either too close or too far away.
			var isNonTriggerPoint = tags == 0x00;
			if (filter == null || isNonTriggerPoint)
			{
				return false;
			}
			return filter(tags);
		}

		/// <summary>
		/// Adds each byte as an unsigned value, so bytes 0x01 and 0xFF sum to 256; the loop ends
		/// when Read returns 0.
		/// </summary>
		private static int GetSimpleCheckSum(string scanFile)
		{
			var sum = 0;
			var buffer = new byte[4096]; // align with block size of likely storage medium
			using (var fileStream = new FileStream(scanFile, FileMode.Open, FileAccess.Read, FileShare.None, 4096, FileOptions.SequentialScan))
			{
				var read = 1;
				while (read > 0)
				{
					read = fileStream.Read(buffer, 0, 4096);
					for (var i = 0; i < read; i++)
					{
						sum += buffer[i];
					}
				}
			}
			return sum;
		}

		/// <summary>
		/// Holds nothing itself; the stream is released through the object LoadScan returns.
		/// </summary>
		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Thrown when a scan file's byte sum, or the running total while streaming, disagrees with the
	/// session checksum.
	/// </summary>
	[Serializable]
	public class CheckSumException : Exception
	{
		public CheckSumException(int expectedChecksum, int actualChecksum)
			: this(GetMessage(expectedChecksum, actualChecksum))
		{
		}

		public CheckSumException(int expectedChecksum, int actualChecksum, Exception innerException)
			: this(GetMessage(expectedChecksum, actualChecksum), innerException)
		{
		}

		private static string GetMessage(int expectedChecksum, int actualChecksum)
		{
			return string.Format("Data is corrupted, USB stick damaged? Expected checksum {0} but got {1}", expectedChecksum, actualChecksum);
		}

		public CheckSumException()
		{
		}

		public CheckSumException(string message) : base(message)
		{
		}

		public CheckSumException(string message, Exception innerException) : base(message, innerException)
		{
		}

		protected CheckSumException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}
}
