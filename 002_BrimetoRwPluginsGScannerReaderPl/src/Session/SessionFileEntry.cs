/*
 * Describes one scan file listed in the session file: its name, checksum, line count per device
 * and the triggers before it. ParseFileEntry splits the text after "file=" on spaces and hands
 * over the triggers, which the constructor copies.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;

namespace Brimeto.Rw.Plugins.GScannerReaderPlugin.Session
{
	internal sealed class SessionFileEntry
	{
		private readonly IReadOnlyDictionary<byte, int> _numScanLines;

		/// <summary>
		/// For "abc00001.gsd 1F 0#10" the checksum is 0x1F = 31 and device 0 has 10 lines. A
		/// missing or non-hex checksum becomes 0, which turns off checksum checks. A malformed
		/// count is skipped, and the same device twice makes Add throw.
		/// </summary>
		public static SessionFileEntry ParseFileEntry(string str, List<SessionTrigger> sessionTriggers)
		{
			var args = str.Split(' '); // eg. "00013.gsd 7D7C8DC7 0#6244 1#6244", "gsd file checksum" "num scanlines device id 0" "num scanlines device id 1"
			var file = args[0];

			var numberFormat = NumberFormatInfo.InvariantInfo;
			if (args.Length < 2 || !int.TryParse(args[1], NumberStyles.HexNumber, numberFormat, out var checksum))
			{
				checksum = 0; // older versions of GEDO didn't output checksums
			}

			var numScanLines = new Dictionary<byte, int>();
			if (args.Length >= 3 && TryParseNumScanLines(args[2], out var deviceId, out var numScanLine))
			{
				numScanLines.Add(deviceId, numScanLine);
			}

			if (args.Length >= 4 && TryParseNumScanLines(args[3], out deviceId, out numScanLine))
			{
				numScanLines.Add(deviceId, numScanLine);
			}

			return new SessionFileEntry(file, new ReadOnlyDictionary<byte, int>(numScanLines), checksum, sessionTriggers);
		}

		/// <summary>
		/// Accepts a digit, then '#', then an integer, so "1#6244" gives device 1 with 6244 lines;
		/// any other shape returns false.
		/// </summary>
		private static bool TryParseNumScanLines(string str, out byte deviceId, out int numScanLines)
		{
			deviceId = 0;
			numScanLines = 2000;
			if (str == null || str.Length < 3)
			{
				return false;
			}

			var id = str[0];
			if (!char.IsNumber(id))
			{
				return false;
			}
			deviceId = (byte) char.GetNumericValue(id);

			if (str[1] != '#')
			{
				return false;
			}

			return int.TryParse(str.Substring(2), out numScanLines);

		}

		/// <summary>
		/// The list must be copied because SessionFileParser clears and reuses it after each entry,
		/// which would otherwise empty this entry's triggers.
		/// </summary>
		public SessionFileEntry(string scanFile, IReadOnlyDictionary<byte,int> numScanLines, int checksum, List<SessionTrigger> sessionTriggers)
		{
			ScanFile = scanFile;
			_numScanLines = numScanLines;
			Checksum = checksum;
			// copy list, just in case...
			Triggers = sessionTriggers.ToArray();
		}

		public string ScanFile { get; }
		public int Checksum { get; }
		public SessionTrigger[] Triggers { get; }

		/// <summary>
		/// Devices with no parsed count report 0 lines.
		/// </summary>
		public int NumScanLines(byte deviceId) => _numScanLines.TryGetValue(deviceId, out var value) ? value : 0;

		public override string ToString()
		{
			var sb = new StringBuilder(ScanFile);
			sb.Append(':');
			sb.Append(' ');
			sb.Append(Triggers.Length);
			sb.Append(" triggers with");
			foreach (var line in _numScanLines)
			{
				sb.Append(' ');
				sb.Append(line.Value);
				sb.Append('(');
				sb.Append('#');
				sb.Append(line.Key);
				sb.Append(')');
			}
			sb.Append(" lines");
			return sb.ToString();
		}
	}
}
