/*
 * Appends timestamped lines or exception text to a file, and does nothing when switched off. The
 * constructor decides once whether logging is active. A false flag, an empty filename or a failure
 * to open the file all leave it inactive, and every write method then returns without touching the
 * writer. Dispose closes the writer only if it was opened, so the logger fits a using block.
 */
using System;
using System.IO;

namespace MelviZa.IO.Logging
{
	/// <summary>
	/// A simple turn on/off logger. 
	/// Written such that if the logger cannot be used, the program does not crash. <BR></BR>
	/// <BR></BR>Example usage:<BR></BR>
	/// using(OnOffLogger log = new OnOffLogger("log.txt",true)) { log.Write("Testing"); }
	/// </summary>
	public class OnOffLogger : IDisposable
	{
		private readonly System.IO.StreamWriter m_StreamWriter;
		private readonly bool m_LoggingEnabled;

		/// <summary>
		/// The logger will be silent if any of the following is true:<BR></BR>
		/// 1) enable = false<BR></BR>
		/// 2) The file could not be created<BR></BR>
		/// 3) One of the streams could not be created.<BR></BR>
		/// </summary>
		/// <param name="filename">The file to save the entries in. Can be an empty string if false for the enable variable.</param>
		/// <param name="enable">Use the logger?</param>
		public OnOffLogger(string filename, bool enable)
		{
			m_LoggingEnabled = enable;
			if (string.IsNullOrEmpty(filename))
			{
				m_LoggingEnabled = false;
			}
			if ( m_LoggingEnabled )
			{
				try
				{ 
					// Opens in append mode, so entries add to an existing file instead of
					// replacing it.
					m_StreamWriter = new StreamWriter(filename, true);  
				}	
				catch
				{
					// Any exception while opening turns logging off, so later writes never reach a
					// null writer.
					m_LoggingEnabled = false;
				}
			}
		}

		/// <summary>
		/// Writes a log entry
		/// </summary>
		/// <param name="logString"></param>
		public void Write(string logString)
		{
			if (m_LoggingEnabled)
			{
				// HH is the 24-hour clock, so an entry made at 14:05 is stamped 14:05.
				string LogTimeStamp = System.DateTime.Now.ToString("[yyyy.MM.dd HH:mm:ss] ");
				m_StreamWriter.WriteLine(LogTimeStamp + logString );
			}
		}

		/// <summary>
		/// Writes an exception to the log
		/// </summary>
		/// <param name="ex"></param>
		public void Write( Exception ex ) 
		{
			if (m_LoggingEnabled)
			{
				string logTimeStamp = DateTime.Now.ToString("[yyyy.MM.dd HH:mm:ss] ");
				string s = ex.ToString();
				if (ex.InnerException != null)
				{
					s += "\r\n" + ex.InnerException.ToString();
				}
				m_StreamWriter.WriteLine(logTimeStamp + s);
			}
		}

		/// <summary>
		/// Writes text to the log without timestamp
		/// </summary>
		/// <param name="logString"></param>
		public void WriteRaw(string logString)
		{
			if (m_LoggingEnabled)
			{
				m_StreamWriter.WriteLine(logString);
			}
		}


		/// <summary>
		/// Is the logging enabled?
		/// </summary>
		public bool IsActive
		{
			get{return m_LoggingEnabled;}
		}

		/// <summary>
		/// Closes the streams
		/// </summary>
		public void Dispose()
		{
			if (m_LoggingEnabled && m_StreamWriter != null)
			{
				try
				{
					// Close errors are swallowed so disposal never throws.
					m_StreamWriter.Close();
				}
				catch
				{
				}
			}
		}
	}
}
