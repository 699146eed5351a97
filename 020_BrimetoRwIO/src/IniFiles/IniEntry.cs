/*
 * Holds one key and value pair together with the name of the section it belongs to. On creation it
 * checks that neither the key nor the value is empty or contains '='. Entries compare equal only
 * when key, value and section all match.
 */
using System;

namespace Brimeto.Rw.IO.IniFiles
{
  /// <summary>
  /// This class represents an immutable 'key=value' pair that is usually
  /// part of a named file section.
  /// </summary>
  public sealed class IniEntry : IEquatable<IniEntry>
  {
    public IniEntry(string key, string value)
      : this(key, value, null)
    { }

    /// <summary>
    /// The section name goes through IniSection.ValidateSectionName, so "[Main]" is stored as
    /// "Main", and null stays null for entries outside any section.
    /// </summary>
    public IniEntry(string key, string value, string section)
    {
      if (string.IsNullOrEmpty(key) || key.Contains("="))
      {
        throw new ArgumentException("Invalid key '" + key + "'");
      }
      if (string.IsNullOrEmpty(value) || value.Contains("="))
      {
        throw new ArgumentException("Invalid value '" + value + "'");
      }

      Key = key;
      Value = value;
      Section = IniSection.ValidateSectionName(section);
    }

    public string Key { get; }
    public string Value { get; }
    public string Section { get; }

    #region ToString, Equals, and GetHashCode

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="other">The object to compare with the current object.</param>
    /// <returns>
    /// true if the specified object is equal to the current object; otherwise, false.
    /// </returns>
    public bool Equals(IniEntry other)
    {
      // String comparison here is ordinal and case-sensitive, so "Gauge" and "gauge" are different
      // keys.
      return (other != null
        && other.Key == Key
        && other.Value == Value
        && other.Section == Section);
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    /// true if the specified object is equal to the current object; otherwise, false.
    /// </returns>
    public override bool Equals(object obj)
    {
      return Equals(obj as IniEntry);
    }

    /// <summary>
    /// Serves as a hash function for a particular type. 
    /// </summary>
    /// <returns>
    /// A hash code for the current <see cref="T:System.Object"/>.
    /// </returns>
    public override int GetHashCode()
    {
      unchecked
      {
        // Combines the three parts with the multiplier 397 and uses 0 for a null section, so
        // entries that are equal always hash alike.
        var result = (Key.GetHashCode() * 397) ^ Value.GetHashCode();
        result = (result * 397) ^ (Section != null ? Section.GetHashCode() : 0);
        return result;
      }
    }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>
    /// A string that represents the current object.
    /// </returns>
    public override string ToString()
    {
      // The section is left out, so two entries from different sections can print the same text.
      return (Key + "=" + Value);
    }
    #endregion
  }
}
