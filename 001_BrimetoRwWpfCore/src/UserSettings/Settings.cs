/*
 * Loads and saves typed preferences as key=value lines in a text file, with derived classes
 * supplying the entries through EnumerateEntries. Construction registers the instance in a shared
 * static list, which rejects a second instance on the same file or on any key that is already
 * claimed, and then reads the file. Reload resets every entry to its default before it applies the
 * parsed lines. Save writes back only the entries that were set. One lock guards the registry, but
 * file reads and writes are not locked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using log4net;


namespace Brimeto.Rw.Wpf.Core.UserSettings
{
  public abstract class Settings
  {
    private const char Separator = '=';
    private static readonly ILog Logger = LogManager.GetLogger("Settings");
    private static readonly object Lock = new();
    private static readonly List<Settings> AllSettings = new();


    /// <summary>
    /// An empty or null filename leaves the instance unregistered and unloaded, and Filename stays
    /// null.
    /// </summary>
    protected Settings([NotNull] string filename)
    {
      if (string.IsNullOrEmpty(filename))
        return;

      Filename = filename;
      Register(this);
      Reload();
    }


    protected string Filename { get; set; }

    /// <summary>
    /// Builds a new set on each access; because entries compare by key, the set holds one entry per
    /// key.
    /// </summary>
    protected HashSet<SettingsEntry> Entries => new(EnumerateEntries());


    public void Reload()
    {
      // ToDictionary throws if a derived class lists the same key twice.
      var entries = EnumerateEntries().ToDictionary(k => k.Key, v => v);

      // Resetting first makes keys that are missing from the file fall back to their defaults
      // instead of keeping earlier values.
      foreach (var entry in entries.Values)
        entry.Reset();

      if (!File.Exists(Filename))
        return;

      Logger.InfoFormat(@"Loading {0} from '{1}'", GetType().Name, Filename);

      using var reader = new StreamReader(Filename);

      for (; ;)
      {
        var line = reader.ReadLine();

        if (line is null)
          break;

        // Splitting only at the first separator keeps later '=' in the value, so "path=a=b" gives
        // key "path" and value "a=b". A blank line gives one token and is logged as invalid.
        var tokens = line.Split(new[] { Separator }, 2);

        if (tokens.Length != 2)
        {
          Logger.ErrorFormat(@"{0} Line '{1}' is invalid!", Filename, line);
          continue;
        }

        var key = tokens[0];
        var value = tokens[1];

        if (entries.TryGetValue(key, out var entry))
          InitValue(entry, value);
        else
          Logger.WarnFormat(@"Unknown key '{0}' with value '{1}' is ignored", key, value);
      }
    }


    public void Save()
    {
      Logger.InfoFormat(@"Saving {0} to '{1}'", GetType().Name, Filename);

      var fi = new FileInfo(Filename);

      if (fi.DirectoryName is not null && !Directory.Exists(fi.DirectoryName))
        Directory.CreateDirectory(fi.DirectoryName);

      // StreamWriter truncates the existing file, so keys that were never set drop out of it and
      // are read back as defaults.
      using var writer = new StreamWriter(Filename);

      foreach (var entry in EnumerateEntries().Where(e => e.HasValue))
        PersistValue(entry, writer);
    }


    protected static void Register(Settings settings)
    {
      lock (Lock)
      {
        // File names are compared without regard to case, so "A.ini" and "a.ini" count as the same
        // file.
        if (AllSettings.Exists(s => string.Equals(settings.Filename, s.Filename, StringComparison.CurrentCultureIgnoreCase)))
          throw new InvalidOperationException(@"Settings file '" + settings.Filename + @"' already registered.");

        var allKeys = new HashSet<SettingsEntry>();

        foreach (var s in AllSettings)
          allKeys.UnionWith(s.Entries);

        // Entry equality depends only on the key, so this finds keys that any registered settings
        // already use.
        var sharedKeys = allKeys.Intersect(settings.Entries).ToArray();

        if (sharedKeys.Any())
          throw new InvalidOperationException(@"Duplicate keys detected: [" + string.Join(@", ", sharedKeys.Select(s => s.Key)) + @"]");

        AllSettings.Add(settings);
      }
    }


    protected abstract IEnumerable<SettingsEntry> EnumerateEntries();


    private static void InitValue([NotNull] SettingsEntry entry, [NotNull] string value)
    {
      // The default value decides the type. A value that fails to parse is logged, and the entry
      // keeps its default. Integers parse with the current culture and doubles with the invariant
      // one.
      if (entry.IsStringType)
        entry.Set(value);
      else if (entry.IsBoolType && bool.TryParse(value, out var bValue))
        entry.Set(bValue);
      else if (entry.IsIntType && int.TryParse(value, out var iValue))
        entry.Set(iValue);
      else if (entry.IsDoubleType && double.TryParse(value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out var dValue))
        entry.Set(dValue);
      else
        Logger.WarnFormat(@"key '{0}' ({1}) has invalid entry '{2}'", entry.Key, entry.DefaultValue.GetType().Name, value);
    }


    private static void PersistValue([NotNull] SettingsEntry entry, [NotNull] StreamWriter w)
    {
      w.Write(entry.Key);
      w.Write(Separator);

      // Line breaks are stored as '¶' (as SettingsEntry.Set does), so a value stays on one line.
      if (entry.IsStringType)
        w.WriteLine(entry.AsString()?.Replace(Environment.NewLine, @"¶"));
      else if (entry.IsBoolType)
        w.WriteLine(entry.AsBool());
      else if (entry.IsIntType)
        w.WriteLine(entry.AsInt());
      else if (entry.IsDoubleType)
        w.WriteLine(entry.AsDouble().ToString(NumberFormatInfo.InvariantInfo));
      else
        throw new NotSupportedException(entry.Key);
    }
  }
}
