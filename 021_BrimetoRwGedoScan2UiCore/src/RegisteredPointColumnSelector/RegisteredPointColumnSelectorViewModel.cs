/*
 * Holds the user's chosen 1-based column numbers and turns the CSV rows into reference points.
 * ReorderPoints reads the file again, guessing the separator and number format, and builds one
 * point per row from the chosen columns. The coordinates are scaled by the given unit's conversion
 * factor. A repeated point name aborts the whole import and shows a message.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.RegisteredPointColumnSelector;

public class RegisteredPointColumnSelectorViewModel : ViewModelBase
{
    private readonly string _filename;
    private int _nameIndex = 1;
    private int _eastingIndex = 1;
    private int _northingIndex = 1;
    private int _elevationIndex = 1;
    /// <summary>
    /// -1 means no code column; the other indices start at column 1.
    /// </summary>
    private int _codeIndex = -1;

    public RegisteredPointColumnSelectorViewModel(string filename)
    {
        _filename = filename;
    }

    public int NameIndex
    {
        get => _nameIndex;
        set
        {
            if (value == _nameIndex) return;
            _nameIndex = value;
            OnPropertyChanged(nameof(NameIndex));
        }
    }

    public int EastingIndex
    {
        get => _eastingIndex;
        set
        {
            if (value == _eastingIndex) return;
            _eastingIndex = value;
            OnPropertyChanged(nameof(EastingIndex));
        }
    }

    public int NorthingIndex
    {
        get => _northingIndex;
        set
        {
            if (value == _northingIndex) return;
            _northingIndex = value;
            OnPropertyChanged(nameof(NorthingIndex));
        }
    }

    public int ElevationIndex
    {
        get => _elevationIndex;
        set
        {
            if (value == _elevationIndex) return;
            _elevationIndex = value;
            OnPropertyChanged(nameof(ElevationIndex));
        }
    }

    public int CodeIndex
    {
        get => _codeIndex;
        set
        {
            if (value == _codeIndex) return;
            _codeIndex = value;
            OnPropertyChanged(nameof(CodeIndex));
        }
    }

    public List<RegisteredPoint>? ReorderPoints(Unit distanceUnit)
    {
        var factor = distanceUnit.ConversionFactor();
        using var reader = new CsvStreamReader(_filename);
        reader.GuessFieldSeparatorAndNumberFormat();
        // Compared with List.Contains, which is case-sensitive and linear, so the check grows
        // quadratically with the row count.
        var usedNames = new List<string>();
        var newPoints = new List<RegisteredPoint>();
        foreach (var items in reader.ReadCsvItems())
        {
            string? name = null;
            double x = 0.0;
            double y = 0.0;
            double z = 0.0;

            // A column beyond this row's width leaves the name null and the coordinate 0.0, so
            // short rows still produce a point.
            if (NameIndex - 1 < items.Length)
            {
                name = items[NameIndex - 1];
                if (usedNames.Contains(name))
                {
                    var caption = Localizer.Get("ReferencePointsDuplicateException/Header");
                    Dialogs.Show(Localizer.Get("ReferencePointsDuplicateException/Message"), caption, MessageBoxButton.OK, MessageBoxImage.Error, null);
                    // Returning null discards every point read so far; the caller gets nothing
                    // rather than a partial list.
                    return null;
                }

                usedNames.Add(name);
            }

            if (EastingIndex - 1 < items.Length)
            {
                // double.Parse throws on text that is not a number in the guessed format, and that
                // exception leaves this method.
                x = double.Parse(items[EastingIndex - 1], reader.NumberFormatInfo);
            }

            if (NorthingIndex - 1 < items.Length)
            {
                y = double.Parse(items[NorthingIndex - 1], reader.NumberFormatInfo);
            }

            if (ElevationIndex - 1 < items.Length)
            {
                z = double.Parse(items[ElevationIndex - 1], reader.NumberFormatInfo);
            }

            // Each value is divided by the factor. For example, 1500 with a factor of 1000 becomes
            // 1.5.
            x = x / factor;
            y = y / factor;
            z = z / factor;
            // Each point is stamped with the current time as it is built, so points within one
            // import can differ slightly.
            var point = new RegisteredPoint(name, new Point3D(x, y, z), DateTime.Now);

            if (CodeIndex > -1 && CodeIndex-1 < items.Length)
            {
                point.Code = items[CodeIndex - 1];
            }

            newPoints.Add(point);
        }

        return newPoints;
    }
}
