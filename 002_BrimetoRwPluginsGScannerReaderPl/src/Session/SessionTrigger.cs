/*
 * Parses start and stop trigger lines from the session file into immutable values holding the
 * device id, the trigger kind and a timestamp in whole microseconds.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Plugins.GScannerReaderPlugin.Session
{
	// Note: This was a mutable class, meaning SessionFileEntry.Triggers is likely affected sometimes!
	// Keep in mind when changing this back to a class.
	internal readonly struct SessionTrigger
	{
		public readonly byte TornadoId;
		public readonly bool IsStartTrigger;
		public readonly long Timestamp;

		/// <summary>
		/// Returns false only for null or for lines without a start or stop prefix; a prefixed line
		/// that is malformed throws from the parser instead.
		/// </summary>
		public static bool TryParseTrigger(string line, out SessionTrigger trigger)
		{
			if (line == null)
			{
				trigger = default(SessionTrigger);
				return false;
			}

			if (line.StartsWith("start", StringComparison.OrdinalIgnoreCase))
			{
				trigger = ParseTrigger(line.Substring("start".Length), true);
				return true;
			}

			if (line.StartsWith("stop", StringComparison.OrdinalIgnoreCase))
			{
				trigger = ParseTrigger(line.Substring("stop".Length), false);
				return true;
			}

			trigger = default(SessionTrigger);
			return false;
		}

		/// <summary>
		/// The first character is the device digit and the number starts two characters in, after
		/// one separator: "0 12.5" gives device 0 and 12.5 s, rounded to 12500000 microseconds.
		/// </summary>
		private static SessionTrigger ParseTrigger(string substring, bool isStartTrigger)
		{
			var tornadoId = (byte) char.GetNumericValue(substring[0]);

			var numberFormat = NumberFormatInfo.InvariantInfo;
			var seconds = double.Parse(substring.Substring(2), NumberStyles.Float, numberFormat);
			var micros = (long) Math.Round(seconds * 1000d * 1000d);

			return new SessionTrigger(tornadoId, isStartTrigger, micros);
		}

		public SessionTrigger(byte tornadoId, bool isStartTrigger, long timestamp)
		{
			TornadoId = tornadoId;
			IsStartTrigger = isStartTrigger;
			Timestamp = timestamp;
		}

		public override string ToString()
		{
			if (!IsStartTrigger)
			{
				return $"{TornadoId}/stop  @ {Timestamp}";
			}
			return $"{TornadoId}/start @ {Timestamp}";
		}
	}
}
