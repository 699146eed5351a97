/*
 * Holds one log entry's lines, optional timestamp and optional checksum, and renders them as text
 * through an ILogFormat. DateTime.MaxValue means no timestamp and an empty hash means no checksum,
 * so the shorter constructors leave those parts out of the output.
 */
using System;
using System.Globalization;

namespace Veldemex.IO.Logging
{
  public class LogEntry
  {

    private readonly DateTime m_Timestamp;
    private readonly string[] m_Lines;
    private readonly string m_Hash;



    public LogEntry( string[] lines, string hash)
      : this( DateTime.MaxValue, lines, hash)
    { }

    public LogEntry( DateTime ts, string[] lines)
      : this(ts, lines, "")
    { }

    public LogEntry( string[] lines)
      : this(DateTime.MaxValue, lines, "")
    { }

    public LogEntry( DateTime ts, string[] lines, string hash)
    {
      m_Timestamp = ts;
      m_Lines = lines;
      m_Hash = hash;
    }

    public string[] Lines
    {
      get { return m_Lines; }
    }

    public DateTime Timestamp
    {
      get { return m_Timestamp; }
    }

    public string Hash
    {
      get { return m_Hash; }
    }


    public override string ToString()
    {
      return ToString(new DefaultLogFormat());
    }

    public string ToString(ILogFormat formatProvider)
    {
      string timeString = "";
      string space = "";
      int pos = 0;
      // Timestamp
      if (m_Timestamp != DateTime.MaxValue)
      {
        timeString = formatProvider.DateBegin + m_Timestamp.ToString(formatProvider.DateFormat, CultureInfo.InvariantCulture) + formatProvider.DateEnd;
        // pos is the prefix width; with the default format it is 1 + 19 + 4 = 24.
        pos = timeString.Length;
      }
      // Lines
      for (int i = 0; i < m_Lines.Length; i++)
      {
        if (i > 0)
        {
          // PadLeft on the empty string gives pos spaces, so each following line lines up under
          // the first; without a timestamp pos stays 0 and nothing is indented.
          timeString += formatProvider.NewLine + space.PadLeft(pos);
        }
        timeString += m_Lines[i];
      }
      // Hash
      if (!String.IsNullOrEmpty(m_Hash))
      {
        // The checksum goes at the end of the last line, not on a line of its own.
        timeString += formatProvider.HashBegin + m_Hash + formatProvider.HashEnd;
      }

      // Every entry ends with a line break, so entries written one after another never run
      // together.
      timeString += formatProvider.NewLine;

      return timeString;
    }
  }
}
