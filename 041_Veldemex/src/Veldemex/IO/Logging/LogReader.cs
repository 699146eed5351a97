using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Veldemex.IO.Logging
{
	/// <summary>
	///     a class for loading logs file
	/// </summary>
	public class LogReader : IDisposable
	{
		/// <summary>
		///     List of the content
		/// </summary>
		private readonly List<LogEntry> m_LogEntrys = new List<LogEntry>();

		private string m_Name;

		private int m_Version;

		private bool m_IsOk;

		private int m_CurrentLogEntry;

		private bool m_HashEnabled;

		private bool m_TimestampEnabled;

		//for the hash
		private readonly Hash.CRC32 m_HashValue;

		/// <summary>
		///     the logformat for this file
		/// </summary>
		private readonly ILogFormat m_LogFormat;

		/// <summary>
		/// </summary>
		/// <param name="filename">the filename of the logfile</param>
		public LogReader(string filename)
			: this(filename, new DefaultLogFormat())
		{
		}

		/// <summary>
		/// </summary>
		/// <param name="filename">the filename of the logfile</param>
		/// <param name="format">the used format</param>
		public LogReader(string filename, ILogFormat format)
		{
			m_LogFormat = format;
			m_HashValue = new Hash.CRC32();

			Read(filename);
		}

		/// <summary>
		///     loade filename and process
		/// </summary>
		/// <param name="filename"></param>
		private void Read(string filename)
		{
			if (File.Exists(filename))
			{
				var lines = File.ReadAllLines(filename);

				//first test the second line, there is the information
				m_IsOk = lines.Length > 1 && ParseHeader(lines[1]);

				//then save the content
				ParseLines(lines);
			}
		}

		/// <summary>
		///     does the file structure looks good
		/// </summary>
		public bool IsLog => m_IsOk;

		/// <summary>
		///     the name of the logfile
		/// </summary>
		public string Name => m_Name;

		/// <summary>
		///     the version of the logfile
		/// </summary>
		public int Version => m_Version;

		/// <summary>
		///     the comment of the logfile, not supported for now
		/// </summary>
		/// <returns></returns>
		public string[] Comment => new[] { "Unsupportet for the moment" };

		/// <summary>
		///     is hashing enables
		/// </summary>
		public bool HashesEnabled => m_HashEnabled;

		/// <summary>
		///     is timestamps enable
		/// </summary>
		public bool TimestampsEnabled => m_TimestampEnabled;

		/// <summary>
		///     returns the current log entry
		/// </summary>
		/// <returns></returns>
		public LogEntry NextEntry()
		{
			if (m_CurrentLogEntry < m_LogEntrys.Count)
			{
				return m_LogEntrys[m_CurrentLogEntry++];
			}

			return null;
		}

		/// <summary>
		///     reset the logEntryCurser
		/// </summary>
		public void Reset()
		{
			m_CurrentLogEntry = 0;
		}

		/// <summary>
		///     returns the number of log entries
		/// </summary>
		/// 
		public int Count => m_LogEntrys.Count;

		/// <summary>
		/// return the entry list
		/// </summary>
		public List<LogEntry> Entries => m_LogEntrys;

		#region Internal

		/// <summary>
		///     parse the line with the regex
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		private bool ParseHeader(string line)
		{
			string reString = @"^//\s+Feat:(?<features>\d+)\s+Version:(?<version>\d+)-(?<classversion>\d+)\s+Name:(?<name>\w+?)$";
			var reOptions = RegexOptions.Multiline;
			var m = Regex.Match(line, reString, reOptions);

			var ok = m.Success;
			//check the match
			if (ok)
			{
				// get the features
				EnableFeatures(m.Groups["features"].Value);
				int ver;
				if (int.TryParse(m.Groups["version"].Value, out ver))
				{
					m_Version = ver;
				}

				m_Name = m.Groups["name"].Value;
			}

			return ok;
		}

		/// <summary>
		///     delete all comment rows
		///     and parse the line
		/// </summary>
		/// <param name="lines"></param>
		private bool ParseLines(string[] lines)
		{
			List<string> list = new List<string>(lines.Length);

			//filter the line
			foreach (var line in lines)
			{
				if (!line.StartsWith("//"))
				{
					list.Add(line);
				}
			}
			//now link them together
			// to parse them again
			var l = string.Join(m_LogFormat.NewLine, list.ToArray());
			return ParseLine(l);
		}

		/// <summary>
		///     parse the line with the content
		/// </summary>
		/// <param name="line"></param>
		private bool ParseLine(string line)
		{
			var ok = false;
			// is a format with a timestamp or hash?
			if (TimestampsEnabled || HashesEnabled)
			{
				ok = ParseRegexLine(line);
			}
			else
			{
				ok = ParseNormalLine(line);
			}

			return ok;
		}

		/// <summary>
		/// </summary>
		/// <param name="line"></param>
		private bool ParseRegexLine(string line)
		{
			var ok = false;
			//the regex line for the date
			var reDate = @"\[(?<date>.+?)]";
			//the regex line for the hash
			var reHash = @"\((?<hash>\w+?)\)";
			//initial expression
			var re = "^";
			//create the correct regex
			if (TimestampsEnabled)
			{
				re += reDate;
				ok = true;
			}

			re += @"(?<line>.+?)";
			if (HashesEnabled)
			{
				re += reHash;
				ok = true;
			}

			re += HashesEnabled ? @".*?$" : @"(?=\n\[|\z)";
			if (ok) //do this only with any anything
			{
				var reOptions = RegexOptions.Multiline | RegexOptions.Singleline;
				var m = Regex.Matches(line, re, reOptions);
				foreach (Match item in m)
				{
					string d = "";
					string l = "";
					string h = "";
					if (TimestampsEnabled)
					{
						d = item.Groups["date"].Value;
					}

					l = item.Groups["line"].Value;
					if (HashesEnabled)
					{
						h = item.Groups["hash"].Value;
					}

					//now create the logentry and add
					m_LogEntrys.Add(CreateLogEntry(d, l.Trim(), h));
				}
			}

			return ok;
		}

		/// <summary>
		///     parses a normal string
		/// </summary>
		/// <param name="line"></param>
		/// <returns></returns>
		private bool ParseNormalLine(string line)
		{
			var ok = !TimestampsEnabled || HashesEnabled;
			if (ok)
			{
				string[] ns = { m_LogFormat.NewLine };
				var parts = line.Split(ns, StringSplitOptions.RemoveEmptyEntries);
				var timestamp = "";
				var hash = "";
				foreach (var item in parts)
				{
					m_LogEntrys.Add(CreateLogEntry(timestamp, item.Trim(), hash));
				}
			}

			return ok;
		}

		/// <summary>
		///     create a LoadEntry class
		/// </summary>
		/// <param name="date"></param>
		/// <param name="line"></param>
		/// <param name="hash"></param>
		/// <returns></returns>
		private LogEntry CreateLogEntry(string date, string line, string hash)
		{
			var stamp = DateTime.MaxValue;
			if (!string.IsNullOrEmpty(date))
			{
				try
				{
					var provider = new System.Globalization.CultureInfo("en-US", true);

					stamp = DateTime.ParseExact(date, m_LogFormat.DateFormat, provider, System.Globalization.DateTimeStyles.NoCurrentDateDefault);
				}
				catch (Exception)
				{
				}
			}
			string[] ns = { m_LogFormat.NewLine };
			var lines = line.Split(ns, StringSplitOptions.RemoveEmptyEntries);

			for (var i = 0; i < lines.Length; i++)
				lines[i] = lines[i].Trim();

			return new LogEntry(stamp, lines, hash);
		}

		/// <summary>
		///     enable the featues
		/// </summary>
		/// <param name="features"></param>
		/// <returns></returns>
		private bool EnableFeatures(string features)
		{
			var ok = false;
			m_TimestampEnabled = false;
			m_HashEnabled = false;
			#region BitTest

			int i;
			if (int.TryParse(features, out i))
			{
				//simple bit mask test
				if ((i & 1) > 0)
				{
					m_TimestampEnabled = true;
				}
				if ((i & 2) > 0)
				{
					m_HashEnabled = true;
				}

				ok = true;
			}
			#endregion
			return ok;
		}

		#endregion

		/// <summary>
		///     a simple check of the hashes
		/// </summary>
		/// <returns></returns>
		public bool CheckHashes()
		{
			var ok = m_HashEnabled;
			if (ok)
			{
				foreach (var entry in m_LogEntrys)
				{
					if (m_HashValue.CalculateHash(entry.Lines) != entry.Hash)
					{
						ok = false;
						break;
					}
				}
			}

			return ok;
		}

		/// <summary>
		///     disposes the hash algorithm
		/// </summary>
		public void Dispose()
		{
			var disp = m_HashValue as IDisposable;
			if (disp != null)
				disp.Dispose();
		}
	}
}
