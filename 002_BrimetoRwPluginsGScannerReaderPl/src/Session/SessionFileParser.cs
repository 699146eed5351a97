/*
 * Parses the session file for one device, pairing each file line with that device's trigger lines
 * seen since the previous file line.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brimeto.Rw.Plugins.GScannerReaderPlugin.Session
{
	internal static class SessionFileParser
	{
		/// <summary>
		/// ToArray runs inside the using block because the inner parser is lazy and would otherwise
		/// read from a closed stream.
		/// </summary>
		internal static SessionFileEntry[] ParseSession(FileInfo sessionFile, int deviceId)
		{
			using (var sr = new StreamReader(sessionFile.OpenRead()))
			{
				return ParseSession(sr, deviceId).ToArray();
			}
		}

		private static IEnumerable<SessionFileEntry> ParseSession(TextReader r, int deviceId)
		{
			var triggers = new List<SessionTrigger>();

			string line;
			while ((line = r.ReadLine()) != null)
			{
				// model == 9 introduced the stop trigger type

				// start0|1 <tornado id> <timestamp>
				// stop0|1 <tornado id> <timestamp>
				// file=<file> <checksum (model 8)> <numScanLinesDevice0> <numScanLinesDevice1>
				if (SessionTrigger.TryParseTrigger(line, out var trigger) && trigger.TornadoId == deviceId)
				{
					// separate trigger list per device (for further processing)
					triggers.Add(trigger);
				}
				else if (line.StartsWith("file=", System.StringComparison.OrdinalIgnoreCase))
				{
					// Triggers after the last file line belong to no entry and are dropped; lines
					// for other devices and unknown lines are ignored.
					yield return SessionFileEntry.ParseFileEntry(line.Substring("file=".Length), triggers);
					triggers.Clear();
				}
				// Issue: there's currently no way to compute the trigger's utc time, so we'll
				// just stick with the relatively precise trigger time in microseconds.
			}
		}
	}
}
