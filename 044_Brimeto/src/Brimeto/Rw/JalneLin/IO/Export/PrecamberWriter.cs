/*
 * Writes precamber records to a comma-separated text file that PrecamberReader can read back. The
 * file has a '#' header block, then one line per record with chainage and length in metres and
 * midspan in millimetres. The records are sorted before writing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Brimeto.Rw.JalneLin.Interfaces;
using Brimeto.Rw.JalneLin.Comparer;

namespace Brimeto.Rw.JalneLin.IO.Export
{
	public class PrecamberWriter
	{
		private readonly System.Globalization.NumberFormatInfo m_Nfi;

        readonly string SEPERATOR = ",";

		/// <summary>
		/// CSTOR
		/// </summary>
		public PrecamberWriter()
		{
			m_Nfi = System.Globalization.NumberFormatInfo.InvariantInfo;
		}

		#region IPrecamberWriter Members

		public bool Write(List<IPrecamberRecord> recordList, string filename)
		{
			// The list is cleared first, so the return value reflects this call only.
			m_ErrorList.Clear();

			// Nothing is written for a null or empty list or an empty filename; the method then
			// returns true because no error was recorded.
			if (null != recordList && recordList.Count > 0 && !string.IsNullOrEmpty(filename))
			{
				// Sorts the caller's list in place with IPrecamberRecordComparer, so the caller
				// sees the new order afterwards.
				recordList.Sort(new IPrecamberRecordComparer());

				try
				{
					// Create directory if not exists
					string dir = Path.GetDirectoryName(filename);
					if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
					{
						Directory.CreateDirectory(dir);
					}
				
					// FileMode.Create replaces any existing file of that name.
					using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
					{
                        using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
						{
							// Every header line starts with '#', which the reader skips.
							sw.WriteLine("#-----------------------------------------------------");
							sw.WriteLine("# Precamber GEDO");
							sw.WriteLine("# Format: Chainage[m],Midspan[mm],Length[m]");
							sw.WriteLine(string.Format("# Seperator: {0}", SEPERATOR));
							sw.WriteLine("# Version: 1");
							sw.WriteLine("#-----------------------------------------------------");

							foreach (IPrecamberRecord record in recordList)
							{
								string line = this.FormatLine(record);
								if (!string.IsNullOrEmpty(line))
								{
									sw.WriteLine(line);
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					AddError(ex);
				}
			}

			return this.m_ErrorList.Count == 0;
		}
		#endregion

		/// <summary>
		/// Fixed-point formats in the invariant culture give '.' decimals and no group separators,
		/// so the comma separator stays unambiguous. E.g. a Midspan of 0.01234 m is written as
		/// "12.3", so anything below 0.1 mm is lost, while chainage and length keep four decimals.
		/// </summary>
		private string FormatLine(IPrecamberRecord record)
		{
			string[] values = new string[3];
			values[0] = record.Chainage.ToString("F4", m_Nfi); // lfd. Chainage 
			values[1] = (record.Midspan * 1000).ToString("F1", m_Nfi); // Midspan in [mm]
			values[2] = record.Length.ToString("F4", m_Nfi); // measuring length in [m]
			return String.Join(SEPERATOR, values);
		}

        /// <summary>
        /// Error list
        /// </summary>
        private readonly List<string> m_ErrorList = new List<string>(5);
        /// <summary>
        /// Writes an exception to the error list
        /// </summary>
        private void AddError(Exception ex)
        {
            AddError(ex.ToString());
        }
        /// <summary>
        /// Writes a string to the error list
        /// </summary>
        private void AddError(string str)
        {
            m_ErrorList.Add(str);
        }

        /// <summary>
        /// Error list to return
        /// </summary>
        /// <example>string[] array = errorlist.ToArray();</example>
        public List<string> Errors
        {
            get
            {
                // Returns the live list itself, which the next Write clears.
                return m_ErrorList;
            }
        }
	}
}
