/*
 * Exercises Settings persistence with a TestSettings of four typed entries on a temporary ini
 * file. The tests save, edit and reload it, or load it from a hand-written file. Each test uses a
 * random key prefix and file name because registration refuses a second instance on the same file
 * or the same keys, as the last test shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Brimeto.Rw.Wpf.Core.UserSettings;
using Xunit;

namespace Brimeto.Rw.Wpf.Core.Tests;

public class SettingsTests : IDisposable
{
    /// <summary>
    /// A new folder for each test class instance; Dispose removes it with everything inside.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "wpfcore-settings-" + Guid.NewGuid().ToString("N"));

    private sealed class TestSettings : Settings
    {
        private readonly string _prefix;

        public TestSettings(string filename, string prefix = "") : base(null)
        {
            _prefix = prefix;
            Name = new SettingsEntry(prefix + "Name", "default");
            Enabled = new SettingsEntry(prefix + "Enabled", false);
            Count = new SettingsEntry(prefix + "Count", 3);
            Factor = new SettingsEntry(prefix + "Factor", 1.5);
            Filename = filename;
            // The entries and Filename are assigned before Register and Reload, so
            // EnumerateEntries returns all four entries and the file name is set when those run.
            Register(this);
            Reload();
        }

        public SettingsEntry Name { get; }
        public SettingsEntry Enabled { get; }
        public SettingsEntry Count { get; }
        public SettingsEntry Factor { get; }

        protected override IEnumerable<SettingsEntry> EnumerateEntries() => new[] { Name, Enabled, Count, Factor };
    }

    private string NewFile() => Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".ini");

    private static string Prefix() => Guid.NewGuid().ToString("N") + ".";

    [Fact]
    public void SavedValuesAreReadBack()
    {
        var file = NewFile();
        var prefix = Prefix();
        var settings = new TestSettings(file, prefix);
        // A value with a line break and an equals sign checks that the stored form keeps both
        // through a save and a reload.
        settings.Name.Set("line one" + Environment.NewLine + "a=b");
        settings.Enabled.Set(true);
        settings.Factor.Set(0.25);
        settings.Save();

        // Changed in memory only, so the reload has to restore the saved value from the file.
        settings.Name.Set("changed");
        settings.Reload();

        Assert.Equal("line one" + Environment.NewLine + "a=b", settings.Name.AsString());
        Assert.True(settings.Enabled.AsBool());
        Assert.Equal(0.25, settings.Factor.AsDouble());
        // Count was never set, so it is not written and stays at its default.
        Assert.Equal(3, settings.Count.AsInt());
        Assert.DoesNotContain(prefix + "Count", File.ReadAllText(file));
    }

    [Fact]
    public void ReloadSkipsBadLinesAndKeepsDefaultsForBadValues()
    {
        var file = NewFile();
        var prefix = Prefix();
        // File.WriteAllLines does not create folders, so the test directory is made first.
        Directory.CreateDirectory(_dir);
        // One case per line: a line without a separator is skipped, an unparsable Count keeps its
        // default of 3, an unknown key is ignored and Name is absent, so it stays "default".
        File.WriteAllLines(file, new[]
        {
            "no separator",
            prefix + "Count=not a number",
            "Unknown=1",
            prefix + "Enabled=True",
            prefix + "Factor=2.5",
        });

        var settings = new TestSettings(file, prefix);

        Assert.Equal(3, settings.Count.AsInt());
        Assert.True(settings.Enabled.AsBool());
        Assert.Equal(2.5, settings.Factor.AsDouble());
        Assert.Equal("default", settings.Name.AsString());
    }

    [Fact]
    public void SecondSettingsOnSameFileOrKeysIsRejected()
    {
        var file = NewFile();
        var prefix = Prefix();
        _ = new TestSettings(file, prefix);

        // The same file in upper case with new keys still clashes, so file names are compared
        // without regard to case. The first instance was discarded but still counts as registered.
        Assert.Throws<InvalidOperationException>(() => new TestSettings(file.ToUpperInvariant(), Prefix()));
        Assert.Throws<InvalidOperationException>(() => new TestSettings(NewFile(), prefix));
    }

    public void Dispose()
    {
        // The folder exists only if a test wrote into it, so existence is checked before the
        // recursive delete.
        if (Directory.Exists(_dir))
            Directory.Delete(_dir, true);
    }
}
