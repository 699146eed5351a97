/*
 * Writes entries and whole sections as text lines and emits a bracketed header only when the
 * section differs from the one written last. Entries of the default section must all come before
 * any named section, because no header can switch back to it.
 */
using System;
using System.IO;

namespace Brimeto.Rw.IO.IniFiles
{
  /// <summary>
  /// This class is used to write ini-style files that contain a list of 
  /// key-value pairs followed by sections (which include other key-value
  /// pairs). Each section has an optional name that is specified as a string
  /// enclosed in square brackets (e.g. "[Column]"). All key-value pairs before
  /// the first section statement are always written to disk first, thus 
  /// avoiding awkward behavior when a client chooses to write entries that
  /// don't always live in the first section (such as it is the case for the
  /// InPoint file format. This option, however, limits the order in which
  /// entries can be written. All calls to <see cref="WriteEntry"/> that 
  /// fall after the first call to <see cref="WriteSection"/> need to be in a 
  /// section and all calls to WriteEntry falling before the first call to 
  /// WriteSection will therefore be placed before the first section.
  /// This different to the behavior of <see cref="IniStreamReader"/> which
  /// will automatically detect key-value pairs located before the first
  /// section and thus support their keys in the read <see cref="IniSection"/>.
  /// 
  /// This class is not thread safe.
  /// </summary>
  public class IniStreamWriter : StreamWriter
  {
    /// <summary>
    /// Name of the section whose header was written last; it is null while still in the default
    /// section.
    /// </summary>
    private string _currentSection;

    public IniStreamWriter(Stream stream)
      : base(stream)
    { }

    public IniStreamWriter(String filename) : base(filename)
    { }

    /// <summary>
    /// This method writes the specified <see cref="IniSection"/> to the ini-
    /// style file. The method expects sections to come in certain order:
    /// Named sections must come after the default section (if present). This
    /// is required as <see cref="IniStreamWriter"/> cannot resolve entries
    /// located before the first section otherwise.
    /// </summary>
    /// <param name="section"></param>
    /// <see cref="WriteEntry"/>.
    public void WriteSection(IniSection section)
    {
      if (section == null)
      {
        throw new ArgumentNullException();
      }

      // Entries follow with no further header checks, each written as key=value.
      WriteSectionHeaderIfRequired(section.Name);
      foreach (var entry in section)
      {
        WriteEntryWithoutSection(entry);
      }
    }

    /// <summary>
    /// This method writes the specified <see cref="IniEntry"/> to the stream
    /// according to its <see cref="IniEntry.Section"/> property.
    /// </summary>
    /// <param name="entry"></param>
    public void WriteEntry(IniEntry entry)
    {
      if (entry == null)
      {
        throw new ArgumentNullException();
      }

      WriteSectionHeaderIfRequired(entry.Section);
      WriteEntryWithoutSection(entry);
    }

    /// <summary>
    /// Names are compared ordinally and case-sensitively, so "Column" after "column" writes a new
    /// header. A null or empty name after a named section throws, while a null name
    /// at the start matches the initial state and writes no header.
    /// </summary>
    private void WriteSectionHeaderIfRequired(string name)
    {
      if (string.Equals(_currentSection, name,
        StringComparison.Ordinal))
      {
        return;
      }
      if (String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(_currentSection))
      {
        throw new ArgumentException(
          "Cannot start default section after a named section");
      }

      _currentSection = name;
      this.WriteLine("[" + name + "]");
    }

    private void WriteEntryWithoutSection(IniEntry entry)
    {
      // Neither key nor value may contain '=' by IniEntry's rules, so the single '=' on the line
      // always separates them.
      this.WriteLine(entry.Key + "=" + entry.Value);
    }
  }
}
