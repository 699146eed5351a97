/*
 * Holds one setting's key, its default and an optional stored value. Each read converts the stored
 * value, so an unset value or one of the wrong type yields the default. Equality and hashing use
 * only the key, and the settings registry relies on this to find duplicates.
 */
using System;

#nullable enable


namespace Brimeto.Rw.Wpf.Core.UserSettings
{
  public sealed class SettingsEntry
  {
    private object? _value;


    public SettingsEntry(string key, object? defaultValue)
    {
      Key = key ?? throw new ArgumentNullException(nameof(key));
      DefaultValue = defaultValue;
      _value = null;
    }


    public string Key { get; }

    public object? DefaultValue { get; }

    internal bool HasValue => _value is not null;


    /// <summary>
    /// Newlines are stored as ¶ so that a multi-line string stays on one line of the file; reading
    /// turns them back into newlines.
    /// </summary>
    public string AsString() => (_value as string)?.Replace(@"¶", Environment.NewLine) ?? (string?)DefaultValue!;

    /// <summary>
    /// A null string is stored as empty, which still counts as set and is saved.
    /// </summary>
    public void Set(string? value) => _value = value?.Replace(Environment.NewLine, @"¶") ?? string.Empty;

    public bool AsBool() => _value is bool b ? b : (bool)DefaultValue!;

    public void Set(bool value) => _value = value;

    public int AsInt() => _value is int i ? i : (int)DefaultValue!;

    public void Set(int value) => _value = value;

    public double AsDouble() => _value is double d ? d : (double)DefaultValue!;

    public void Set(double value) => _value = value;

    public void Reset() => _value = null;


    public bool IsStringType => DefaultValue is string || DefaultValue is null;

    public bool IsBoolType => DefaultValue is bool;

    public bool IsIntType => DefaultValue is int;

    public bool IsDoubleType => DefaultValue is double;

    public override int GetHashCode() => Key.GetHashCode();

    public override bool Equals(object? obj)
    {
      return obj is SettingsEntry o && string.Equals(o.Key, Key);
    }
  }
}
