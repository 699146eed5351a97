/*
 * Parses precamber text files into IPrecamberRecord objects, one per data line of comma-separated
 * chainage, midspan and length. Read opens a file as UTF-8 and hands it to ReadStream, which does
 * the parsing. Both clear the shared error list first, so Errors describes only the latest call.
 * Bad lines are logged and skipped instead of stopping the read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Brimeto.Rw.JalneLin.Interfaces;

namespace Brimeto.Rw.JalneLin.IO.Import
{
	/// <summary>
	/// Reader for precamber files
	/// </summary>
	public class PrecamberReader
	{
		/// <summary>
		/// Number format information
		/// </summary>
		private readonly System.Globalization.NumberFormatInfo m_Nfi;

		/// <summary>
		/// Constructor
		/// </summary>
		public PrecamberReader()
		{
			// The invariant culture makes '.' the decimal mark whatever the system locale,
			// matching what PrecamberWriter produces.
			m_Nfi = System.Globalization.NumberFormatInfo.InvariantInfo;
		}

		#region IPrecamberReader Members

		public List<IPrecamberRecord> Read(string filename)
		{
			List<IPrecamberRecord> recordList = new List<IPrecamberRecord>();
			m_ErrorList.Clear();

			// A null, empty or missing filename returns an empty list without recording an error.
			if (!string.IsNullOrEmpty(filename) && File.Exists(filename))
			{
				using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
				{
                    using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
					{
						recordList = ReadStream(sr);
					}
				}
			}

			return recordList;
		}

		/// <summary>
		/// File StreamReader
		/// </summary>
		public List<IPrecamberRecord> ReadStream(StreamReader streamReader)
		{
			List<IPrecamberRecord> recordList = new List<IPrecamberRecord>();
			m_ErrorList.Clear();
			bool noerror = true;

			char[] seperator = SEPERATOR;
			string line;
			while ((line = streamReader.ReadLine()) != null)
			{
				// noerror is reset for every line, so one bad line does not block the ones after
				// it.
				noerror = true;
				string l = line.Trim();
				// Blank lines and lines starting with '#' or '!' after trimming are ignored, which
				// covers the '#' header the writer emits.
				if (!string.IsNullOrEmpty(l) && !l.StartsWith("#") && !l.StartsWith("!"))
				{
					string[] values = l.Split(seperator);
					// Exactly three fields are needed; e.g. "10.0,5.0,3.0," splits into four and
					// is logged with the count 4.
					if (values.Length == 3)
					{
						double d_chainage = 0;
						double d_midspan = 0;
						double d_length = 0;

						// Each field is parsed on its own, so every bad field adds its own error.
						// Whitespace around a value is accepted by Double.Parse.
						try
						{
							d_chainage = Double.Parse(values[0], m_Nfi);
						}
						catch (Exception ex)
						{
							AddError(ex);
							noerror = false;
						}

						try
						{
							// E.g. "12.5" in the file gives 0.0125 m.
							d_midspan = Double.Parse(values[1], m_Nfi) / 1000.0; //file is [mm] but we need it [m]
						}
						catch (Exception ex)
						{
							AddError(ex);
							noerror = false;
						}

						try
						{
							d_length = Double.Parse(values[2], m_Nfi);
						}
						catch (Exception ex)
						{
							AddError(ex);
							noerror = false;
						}

						if (noerror == false)
						{
							// don't add record
							continue;
						}

						recordList.Add(new Precamber.PrecamberRecord(d_chainage, d_midspan, d_length));
					}
					else
					{
						AddError(string.Format("Values in line are not correct: {0}", values.Length.ToString()));
					}
				}
			}

			return recordList;
		}
		#endregion

        readonly char[] SEPERATOR = new char[] {','};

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
                // Returns the live list itself, which the next Read or ReadStream clears.
                return m_ErrorList;
            }
        }
	}
}
