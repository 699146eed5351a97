/*
 * Holds the session entries and device key/value metadata for one scan folder and device, read
 * from the session file and device file next to the scan. LoadFor finds both files and returns the
 * previous instance when they are unchanged, so consecutive scans from one folder are parsed only
 * once. Otherwise Load parses both files into a new immutable instance. The indexer maps a scan
 * path to its entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Brimeto.Rw.Plugins.GScannerReaderPlugin.Session;
using Brimeto.Rw.Plugins.ScannerPlugins;

namespace Brimeto.Rw.Plugins.GScannerReaderPlugin
{
	internal sealed class GScannerSessionMetadata
	{
		public const string SessionFilename = "session.txt";

		/// <summary>
		/// The device file path contains the device id, so switching device forces a reload even
		/// when the session file is the same.
		/// </summary>
		public static GScannerSessionMetadata LoadFor(IRawScan scan, GScannerSessionMetadata previous)
		{
			if (scan == null) throw new ArgumentNullException("scan");

			var scanDir = Path.GetDirectoryName(scan.FileName);
			if (scanDir == null)
			{
				throw new DirectoryNotFoundException(scan.FileName);
			}

			var sessionFile = new FileInfo(Path.Combine(scanDir, SessionFilename));
			if (!sessionFile.Exists)
			{
				throw new FileNotFoundException(sessionFile.FullName);
			}

			var deviceId = scan.DeviceId;
			var metaFile = new FileInfo(Path.Combine(scanDir, string.Format("device{0}.txt", deviceId)));

			if (FilesAreEqual(sessionFile, previous?.SessionFile) && FilesAreEqual(metaFile, previous?.MetaFile))
			{
				return previous;
			}

			return Load(sessionFile, deviceId, metaFile);
		}

		/// <summary>
		/// Equal means the same full path and, unless both are missing, the same length, creation
		/// time and last write time. The previous FileInfo keeps the values it cached when first
		/// read, so a file rewritten since then compares unequal.
		/// </summary>
		private static bool FilesAreEqual(FileInfo a, FileInfo b)
		{
			if (a == null && b == null) return true;
			if (a == null || b == null) return false;
			if (!a.FullName.Equals(b.FullName)) return false;
			if (!a.Exists && !b.Exists) return true;
			if (a.Exists != b.Exists) return false;
			return a.Length == b.Length && a.CreationTimeUtc.Equals(b.CreationTimeUtc) && a.LastWriteTimeUtc.Equals(b.LastWriteTimeUtc);
		}

		/// <summary>
		/// The device file may be missing; the parser then yields no keys.
		/// </summary>
		private static GScannerSessionMetadata Load(FileInfo sessionFile, int deviceId, FileInfo metaFile)
		{
			if (sessionFile == null) throw new ArgumentNullException(nameof(sessionFile));
			if (metaFile == null) throw new ArgumentNullException(nameof(metaFile));
			if (!sessionFile.Exists) throw new ArgumentException(nameof(sessionFile));

			var scanFiles = SessionFileParser.ParseSession(sessionFile, deviceId);
			var meta = MetaFileParser.ParseMeta(metaFile);

			return new GScannerSessionMetadata(sessionFile, deviceId, metaFile, scanFiles, meta);
		}

		private GScannerSessionMetadata(FileInfo sessionFile, int deviceId, FileInfo metaFile, SessionFileEntry[] scanFiles, IReadOnlyDictionary<string, string> meta)
		{
			SessionFile = sessionFile;
			MetaFile = metaFile;
			ScanFiles = scanFiles;

			DeviceId = deviceId;
			// Keys absent from the device file leave the property null, which makes the reader's
			// TryGet methods return false.
			GedoSerialNo = meta.TryGetValue("TOWER_SN", out var sn) ? sn : null;
			GedoFirmwareVersion = meta.TryGetValue("TOWER_FW", out var fw) ? fw : null;
			ScannerSerialNo = meta.TryGetValue("SCANNER_SN", out var scannerSn) ? scannerSn : null;
		}

		public FileInfo SessionFile { get; }
		public FileInfo MetaFile { get; }
		public SessionFileEntry[] ScanFiles { get; }

		public int DeviceId { get; }
		public string GedoSerialNo { get; }
		public string GedoFirmwareVersion { get; }
		public string ScannerSerialNo { get; }

		// currently hardcoded...
		public string ScannerProductName => "X7P";

		/// <summary>
		/// Only the file-name part is compared, ignoring case, so a full path and a bare name find
		/// the same entry; blank input or an unlisted file gives null.
		/// </summary>
		public SessionFileEntry this[string scanFile]
		{
			get
			{
				if (string.IsNullOrWhiteSpace(scanFile))
				{
					return null;
				}
				var name = Path.GetFileName(scanFile);
				return ScanFiles.FirstOrDefault(f => f.ScanFile.Equals(name, StringComparison.OrdinalIgnoreCase));
			}
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.AppendLine($"SN{GedoSerialNo} with {ScanFiles.Length} gsd files:");
			sb.Append(string.Join(Environment.NewLine, (IEnumerable<SessionFileEntry>)ScanFiles));
			return sb.ToString();
		}
	}
}
