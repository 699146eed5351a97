/*
 * Appends entries to one log file through a single shared instance reached via Instance. Each
 * Write first checks its priority against the threshold. It then writes a header block if the file
 * does not exist yet, opens the file in append mode, writes one LogEntry with an optional
 * timestamp and CRC32 checksum, and closes the file again, so the file is never held open between
 * calls. Filename and LogPath decide where the file goes and create its directory when set; the
 * default name is the day the instance was created plus ".log".
 */
using System;
using System.IO;
using System.Globalization;
using Veldemex.Hash;

namespace Veldemex.IO.Logging
{
  // -------------------------------------------------------------------------
  /// <summary>
  /// Handles the writing of data into a log file.  Supports the following features:
  /// <br/>IntegrityChecking (CRC-32), DateTime Timestamping, Filtering by priority
  /// <br/><br/>All entries are currently written in the file defined by the 
  /// <see cref="Filename"/> property. Only one instance is supported per process
  /// (runtime).
  /// </summary>
  public sealed class Logger : IDisposable
  {
    // Current version of the log file
    private const int LoggerVersion = 1;


    // -----------------------------------------------------------------------
    public string Name { get; set; }

    // -----------------------------------------------------------------------
    public int Version { get; set; }


    // Variables
    private string m_Extension = ".log";
    private string m_Filename;
    /// <summary>
    /// Entries are written only when their priority is at most this value, so lower numbers mean
    /// higher importance.
    /// </summary>
    private int m_CurrentPriority;

    private readonly CRC32 m_HashValue;
    private readonly DateTimeFormatInfo m_DateFormatInfo;

    /// <summary>
    /// Null except during a header or entry write, since every write opens and then closes it.
    /// </summary>
    private StreamWriter m_LogWriter;

    private bool m_EnableChecksum = true;
    private bool m_EnableDate = true;


    // -----------------------------------------------------------------------
    public string[] Comment { get; set; }


    /*********************************************************/

    private Logger()
    {
      // The day is taken once, so a long-running process keeps writing to the file named after the
      // day the instance was created.
      DateTime day = DateTime.Now;

      // Set through the property so CheckDirectory runs; a bare file name has no directory, so
      // nothing is created and the file resolves against the current working directory.
      Filename = day.ToString("yyyyMMdd") + m_Extension; // define the filename for logging
      Name = "Log";
      Version = 1; // first version of the log file
      Comment = new string[] { "" }; // no comments
      m_CurrentPriority = int.MaxValue; // log everything by default!

      m_HashValue = new CRC32();

      m_DateFormatInfo = new DateTimeFormatInfo
      {
        DateSeparator = "/",
        TimeSeparator = ":"
      };

    }

    /// <summary>
    /// An explicit static constructor stops the type from being marked beforefieldinit, so instance
    /// is created no earlier than the first use of the type.
    /// </summary>
    static Logger() { }

    static readonly Logger instance = new Logger();

    // Logger is a singleton
    public static Logger Instance
    {
      get { return instance; }
    }

    public string LogPath
    {
      get { return Path.GetDirectoryName(Filename); }
      set
      {
        string filenameOnly = Path.GetFileName(Filename);
        string newPath = "";

        // A value that is not an existing file is used as the directory itself, while an existing
        // file gives only its directory. For example, with Filename "x.log", setting "logs" gives
        // "logs\x.log".
        if ( !new FileInfo(value).Exists )
        {
          // we have got a new path
          newPath = value;
        }
        else
        {
          // we have to get the path only from the filepath
          newPath = Path.GetDirectoryName(value);
        }

        // Joined with a backslash; assigning the result to Filename creates the directory if it is
        // missing.
        string output = newPath + "\\" + filenameOnly;

        Filename = output;

      }
    }

    public string Filename
    {
      get { return m_Filename; }
      set
      {
        m_Filename = value;
        // m_Extension follows the new name, so it is ".log" only until a name with another
        // extension is set.
        m_Extension = Path.GetExtension(value);
        CheckDirectory();
      }
    }


    public int Priority
    {
      get { return m_CurrentPriority; }
      // Negative values are ignored. Zero is kept, but Write throws for priorities of 0 or less
      // and every positive priority exceeds 0, so at 0 nothing is written.
      set { if (value >= 0) m_CurrentPriority = value; }
    }


    public bool EnableTimeStamp
    {
      get { return m_EnableDate; }
      set { m_EnableDate = value; }
    }


    public bool EnableCheckSum
    {
      get { return m_EnableChecksum; }
      set { m_EnableChecksum = value; }
    }

    /*********************************************************/

    private void Open()
    {
      OpenLogFile(Filename);
    }


    private void OpenLogFile(string filename)
    {
      // Any writer still open is flushed and closed first, so at most one stream is held.
      Close();


      if (!String.IsNullOrEmpty(filename))
      {
        // FileMode.Append creates a missing file and starts at the end of an existing one, so
        // earlier entries are kept.
        FileStream stream = new FileStream(filename, FileMode.Append, FileAccess.Write);
        m_LogWriter = new StreamWriter(stream);
      }
    }


    private void Close()
    {
      if (m_LogWriter != null)
      {
        m_LogWriter.Flush();
        m_LogWriter.Close();
        m_LogWriter = null;
      }
    }

    /*********************************************************/

    public void Write(string line, int priority)
    {
      string[] loglines = new string[] { line };

      Write(loglines, priority);
    }


    public void Write(string line)
    {
      // Priority 1 passes every threshold except 0.
      Write(line, 1);
    }


    public void Write(string[] line, int priority)
    {
      // Throws LoggingException for a priority of 0 or less; otherwise returns quietly when the
      // entry is filtered out or no file name is set.
      if (!CheckLogging(priority))
      {
        return;
      }

      // MaxValue tells LogEntry to leave the timestamp out.
      DateTime timeStamp = DateTime.MaxValue;
      string hash = "";

      // Check, if the file is new. So it requires the header.
      WriteHeader();

      // Opened after WriteHeader, which opens and closes the file itself.
      this.Open();

      // Setup the TimeStamp 
      if (m_EnableDate)
      {
        timeStamp = DateTime.Now;
      }


      // Setup the Checksum for logging
      if (m_EnableChecksum)
      {
        // The checksum covers the lines as passed, before any timestamp or layout is added.
        hash = m_HashValue.CalculateHash(line);
      }


      // Write the data into the file
      LogEntry entry = new LogEntry(timeStamp, line, hash);
      // ToString uses DefaultLogFormat, so the date and hash layout come from there.
      m_LogWriter.Write(entry.ToString());

      this.Close();
    }

    private bool CheckLogging(int priority)
    {
      bool status = false;

      // check for the priority validation
      if (priority <= 0)
      {
        throw new LoggingException("Priority must be >0");
      }


      // An empty file name turns logging off instead of failing.
      if (priority <= m_CurrentPriority && !String.IsNullOrEmpty(m_Filename))
      {
        status = true;
      }

      return status;
    }


    private void CheckDirectory()
    {
      // A directory is created only when the path names one.
      string directory = Path.GetDirectoryName(Filename);
      if (!String.IsNullOrEmpty(directory))
      {
        if (!Directory.Exists(directory))
        {
          Directory.CreateDirectory(directory);
        }
      }
    }


    private void WriteHeader()
    {
      // The header goes only into a file that does not exist yet, so a file that already exists
      // never gets one.
      if (!File.Exists(Filename))
      {
        this.Open();

        string seperator = "//************************************************************************************************************************";
        m_LogWriter.WriteLine(seperator);

        // Bit 0 marks timestamps and bit 1 checksums; with both enabled the header shows Feat:3.
        uint feat = 0;
        if (m_EnableChecksum)
        {
          feat = feat | 2; // bit: 1 == true
        }
        if (m_EnableDate)
        {
          feat = feat | 1; // bit: 0 == true
        }

        // With the defaults this reads "//   Feat:3   Version:1-1   Name:Log"; the first number is
        // the settable Version and the second the fixed LoggerVersion.
        String header = "//   Feat:" + feat
          + "   Version:" + Version + "-" + LoggerVersion
          + "   Name:" + Name;
        m_LogWriter.WriteLine(header);

        // The default Comment of one empty string still writes one "//   " line.
        if (Comment != null)
        {
          foreach (string comment in Comment)
          {
            m_LogWriter.WriteLine("//   " + comment);
          }
        }

        m_LogWriter.WriteLine(seperator);

        this.Close();
      }
    }

    public void Dispose()
    {
      // The writer is normally null here, because each write closes it and sets it to null.
      this.m_HashValue?.Dispose();

      this.m_LogWriter?.Dispose();
    }
  }




}
