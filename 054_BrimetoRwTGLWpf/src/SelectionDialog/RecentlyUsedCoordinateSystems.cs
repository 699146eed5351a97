/*
 * Keeps the most recently chosen coordinate systems in memory, newest first, and mirrors them as
 * numbered .csib files in a folder under the user's application data. The constructor loads the
 * files once; SetLastUsedSystem moves or inserts a choice at the front and rewrites every file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Brimeto.Rw.TGL.Wpf.SelectionDialog;

internal class RecentlyUsedCoordinateSystems
{
    private static RecentlyUsedCoordinateSystems? _singleton;

    public static RecentlyUsedCoordinateSystems Instance => _singleton ??= new RecentlyUsedCoordinateSystems();

    private readonly IList<CoordinateSystems.GeodeticCoordinateSystem> _recentlyUsed;

    public static string Path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Brimeto", "RecentCoordinateSystems");
    public const int MaxCount = 5;

    private RecentlyUsedCoordinateSystems()
    {
        _recentlyUsed = new List<global::Brimeto.Rw.TGL.CoordinateSystems.GeodeticCoordinateSystem>();

        if (!Directory.Exists(Path))
            return;

        // load only a few of the items
        foreach (string file in Directory.EnumerateFiles(Path, "*.csib").OrderBy(o => o).Take(RecentlyUsedCoordinateSystems.MaxCount))
        {
            try {
                // File names 00, 01 and so on sort in save order, so the first five files are the
                // newest; unreadable files are skipped.
                _recentlyUsed.Add(global::Brimeto.Rw.TGL.CoordinateSystems.GeodeticCoordinateSystem.Deserialize(file));
            }
            catch (Exception)
            {
                // ignore this item
            }
        }
    }

    public GeodeticCoordinateSystemViewModel[] GetArray()
    {
        var recentlyUsed = _recentlyUsed;
        var length = recentlyUsed.Count;
        var array = new GeodeticCoordinateSystemViewModel[length];
        for (int i = 0; i < length; i++)
        {
            array[i] = new GeodeticCoordinateSystemViewModel(recentlyUsed[i]);
        }
        return array;
    }

    public void SetLastUsedSystem(GeodeticCoordinateSystemViewModel item)
    {
        ArgumentNullException.ThrowIfNull(item);

        var csib = item.GeodeticCoordinateSystem;

        var currentIndex = _recentlyUsed.IndexOf(csib);
        // If the system is already first, nothing changes and no files are written.
        if (currentIndex == 0)
            return;

        // move to first
        if (currentIndex > 0)
            _recentlyUsed.RemoveAt(currentIndex);

        // For example, [A, B, C] with C chosen becomes [C, A, B], and a new D gives [D, A, B, C].
        // The list is trimmed to MaxCount after the insert, dropping the oldest entries.
        _recentlyUsed.Insert(0, csib);
        while (_recentlyUsed.Count > MaxCount)
            _recentlyUsed.RemoveAt(_recentlyUsed.Count - 1);
        SaveAllItems();
    }

    private void SaveAllItems()
    {
        if (!Directory.Exists(Path))
            Directory.CreateDirectory(Path);
        else
        {
            // delete all
            foreach (string fileName in Directory.EnumerateFiles(Path, "*.csib"))
                File.Delete(fileName);
        }

        // save them all
        for (int i = 0; i < _recentlyUsed.Count; i++)
        {
            // save item
            string fileName = System.IO.Path.Combine(Path, $"{i:00}.csib");
            // Two-digit names, such as 03.csib for index 3, keep name order equal to list order
            // for up to 100 items.
            _recentlyUsed[i].Serialize(fileName);
        }
    }
}
