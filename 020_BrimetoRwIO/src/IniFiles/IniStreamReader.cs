/*
 * Reads key=value lines from a text stream and tags each entry with the most recent bracketed
 * header as its section. On request it groups those entries into IniSection objects. Blank lines
 * and lines that start with ';' after trimming are skipped. Any other line that is neither a
 * header nor a key=value pair stops reading with InvalidDataException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Brimeto.Rw.IO.IniFiles
{
  /// <summary>
  /// This class reads 'ini-style' files which contain key-value pairs that
  /// might be separated by sections denoted in square brackets. Note that
  /// key-value pairs are allowed before the first section header.
  /// 
  /// This class is not thread safe.
  /// </summary>
  public class IniStreamReader : StreamReader
  {
    /// <summary>
    /// A header starts the line; whatever lies between that '[' and the last ']' is the section name.
    /// </summary>
    private static readonly Regex SectionExpression
      = new Regex(@"^\[(?<section>.+)\]");
    /// <summary>
    /// The key is a run of non-blank characters, and the value is everything after the '=' and any
    /// blanks that follow it; "Gauge = 1435" gives key "Gauge" and value "1435".
    /// </summary>
    private static readonly Regex KeyValueExpression
      = new Regex(@"(?<key>\S+)\s*=\s*(?<value>[^\r\n]*)");
    private const char CommentChar = ';';

    public IniStreamReader(Stream stream)
      : base(stream)
    { }

    public IniStreamReader(String filename) : base(filename)
    { }

    /// <summary>
    /// This method groups all ini-file entries by sections and creates one
    /// <see cref="IniSection"/> for each. Entries that are located before the
    /// first section (named or unnamed) header are assigned to an <see cref="IniSection"/>
    /// instance with <see cref="IniSection.Name"/> set to <see langword="null" />.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="IOException">An I/O error occurs. </exception>
    /// <exception cref="ObjectDisposedException">The <see cref="T:System.IO.StreamReader"/> is closed. </exception>
    public IEnumerable<IniSection> ReadSections()
    {
      // When enumerated, all entries are read before the first section is produced. Groups appear
      // in order of first appearance, and each IniSection rejects duplicate keys within its group.
      return (from e in ReadEntries()
              group e by e.Section
              into grp
              select new IniSection(grp.Key, grp));
    }

    /// <summary>
    /// This method iterates over all key-value pairs that are specified in
    /// the ini-style file. Note that entries that are located before the
    /// first section (named or unnamed) header will have 
    /// <see cref="IniEntry.Section"/> set to <see langword="null" />.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="IOException">An I/O error occurs. </exception>
    /// <exception cref="ObjectDisposedException">The <see cref="T:System.IO.StreamReader"/> is closed. </exception>
    public IEnumerable<IniEntry> ReadEntries()
    {
      // Stays null until the first header, so entries before it belong to the default section.
      string section = null;
      string line;
      while ((line = ReadLine()) != null)
      {
        line = line.Trim();
        if (line.Length == 0 || line[0] == CommentChar)
        {
          // skip naked comments and empty lines
          continue;
        }
        var match = SectionExpression.Match(line);
        if (match.Success)
        {
          section = match.Groups["section"].Value;
          continue;
        }
        match = KeyValueExpression.Match(line);
        if (!match.Success)
        {
          throw new InvalidDataException("invalid key=value pair: '" + line + "'");
        }
        var key = match.Groups["key"].Value;
        var value = match.Groups["value"].Value;
        // Entries are produced lazily, so an empty value such as "Name =" throws ArgumentException
        // from IniEntry only when that line is reached.
        yield return new IniEntry(key, value, section);
      }
    }
  }
}
