/*
 * Groups the entries of one named or default section under unique, case-sensitive keys and offers
 * typed lookups of their values. Every stored entry carries the section's own name, even if it was
 * created for another section or for none. ValidateSectionName, which IniEntry also uses, strips
 * brackets and surrounding blanks from names and rejects names that are empty or contain brackets
 * or a newline.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.Rw.IO.IniFiles
{
  /// <summary>
  /// This class represents an immutable file section of a ini-style
  /// file that consists of a section name followed by a list of entries.
  /// </summary>
  public sealed class IniSection : IEnumerable<IniEntry>
  {
    /// <summary>
    /// Keyed by entry key with the default string comparer, so lookups are case-sensitive.
    /// </summary>
    private readonly Dictionary<string, IniEntry> _entries;

    /// <summary>
    /// A null name makes this the default section. A second entry with a key already seen throws
    /// ArgumentException.
    /// </summary>
    public IniSection(string name, IEnumerable<IniEntry> entries)
    {
      if (entries == null)
      {
        throw new ArgumentNullException("entries");
      }

      name = ValidateSectionName(name);
      Name = name;

      var d = new Dictionary<string, IniEntry>(13);

      try
      {
        foreach (var entry in entries)
        {
          var key = entry.Key;
          if (d.ContainsKey(key))
          {
            throw new ArgumentException("Duplicate key '" + key + "'");
          }
          // overwrite entry's section with section name in case it is null
          // or differs from the section name
          if (entry.Section != name)
          {
            d.Add(key, new IniEntry(key, entry.Value, name));
          }
          else
          {
            d.Add(key, entry);
          }
        }
      }
      finally
      {
        _entries = d;
      }
    }

    public string Name { get; }

    /// <summary>
    /// This indexer fetches the value of the entry assigned to the specified
    /// key (case sensitive).
    /// </summary>
    /// <param name="key"></param>
    /// <exception cref="KeyNotFoundException"></exception>
    /// <returns></returns>
    public string this[string key]
    {
      get { return _entries[key].Value; }
    }

    public int Count
    {
      get { return _entries.Count; }
    }

    public bool ContainsKey(string key)
    {
      return _entries.ContainsKey(key);
    }

    public bool TryGetValue(string key, out string value)
    {
      IniEntry e;
      if (_entries.TryGetValue(key, out e))
      {
        value = e.Value;
        return true;
      }
      value = null;
      return false;
    }

    public int GetInt(string key)
    {
      return int.Parse(this[key]);
    }

    /// <summary>
    /// Returns false only when the key is missing; a value that is present but not an integer makes
    /// int.Parse throw instead of returning false.
    /// </summary>
    public bool TryGetInt(string key, out int value)
    {
      string s;
      if (TryGetValue(key, out s))
      {
        value = int.Parse(s);
        return true;
      }
      value = 0;
      return false;
    }

    public double GetDouble(string key, IFormatProvider provider)
    {
      return double.Parse(this[key], provider);
    }

    /// <summary>
    /// Reports a missing key with NaN and false, while an unparsable value throws, as in TryGetInt.
    /// The provider decides the decimal separator, so "1,5" reads as 1.5 only under a provider that
    /// uses a comma.
    /// </summary>
    public bool TryGetDouble(string key, IFormatProvider provider,
      out double value)
    {
      string s;
      if ((TryGetValue(key, out s)))
      {
        value = double.Parse(s, provider);
        return true;
      }
      value = Double.NaN;
      return false;
    }

    /// <summary>
    /// T must be an enum type. The stored text is matched to member names ignoring case, so "left"
    /// and "LEFT" give the same member.
    /// </summary>
    public T GetEnum<T>(string key)
    {
      Type type = typeof (T);
      if (!type.IsEnum)
      {
        throw new ArgumentException(type.Name + " is not an enum");
      }
      return (T) Enum.Parse(type, this[key], true);
    }

    /// <summary>
    /// Returns an enumerator that can iterate through the entries in this section.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.Generic.IEnumerable`1"/> if entries
    /// that can be used to iterate through the collection.
    /// </returns>
    /// <filterpriority>1</filterpriority>
    public IEnumerator<IniEntry> GetEnumerator()
    {
      return _entries.Values.GetEnumerator();
    }

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.IEnumerator"/> object
    /// that can be used to iterate through the collection.
    /// </returns>
    /// <filterpriority>2</filterpriority>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return _entries.Values.GetEnumerator();
    }

    /// <summary>
    /// Returns null for the default section. Otherwise it removes leading '[', blanks and tabs and
    /// trailing ']', blanks and tabs: " [Column] " becomes "Column", while "[]" trims to empty and
    /// throws.
    /// </summary>
    internal static string ValidateSectionName(string name)
    {
      if (name == null)
      {
        // default section
        return null;
      }
      name = name.TrimStart('[', ' ', '\t').TrimEnd(']', ' ', '\t');
      if (name.Length == 0)
      {
        throw new ArgumentException("section name must not be empty");
      }
      if (name.Contains("[") || name.Contains("]")
        || name.Contains(Environment.NewLine))
      {
        throw new ArgumentException(
          "section name must not contain '[', ']', or newline: '" + name + "'");
      }
      return name;
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    public override string ToString()
    {
      return "[" + Name + "]";
    }
  }
}
