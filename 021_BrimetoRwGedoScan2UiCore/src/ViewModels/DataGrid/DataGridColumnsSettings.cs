/*
 * Persists a WPF DataGrid's column order and visibility as a comma-separated list of integers,
 * read and written through the supplied getter and setter delegates. A visible column is stored as
 * its display index. A hidden column is stored as the bitwise complement of its display index,
 * which keeps index 0 distinguishable (~0 = -1). The constructor loads the saved string. Attach
 * then applies it to the grid, writes it back, and tracks reordering. The indexer needs Attach to
 * have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.DataGrid;

public sealed class DataGridColumnsSettings : ViewModelBase
{
    private readonly Func<string> _appSettingGetter;
    private readonly Action<string> _appSettingSetter;
    /// <summary>
    /// Holds one entry per column in grid order. For example, -3 means the column is hidden at
    /// display index 2 (~2).
    /// </summary>
    private readonly int[] _columnIndices;

    private DataGridColumn[]? _columns;

    /// <summary>
    /// The default is every column visible, in its declared order.
    /// </summary>
    public DataGridColumnsSettings(int numColumns, Func<string> appSettingGetter, Action<string> appSettingSetter)
    {
        _appSettingGetter = appSettingGetter ?? throw new ArgumentNullException(nameof(appSettingGetter));
        _appSettingSetter = appSettingSetter ?? throw new ArgumentNullException(nameof(appSettingSetter));
        _columnIndices = new int[numColumns];
        for (var i = 0; i < numColumns; i++)
        {
            _columnIndices[i] = i;
        }

        LoadAppSetting();
    }

    public string? AppSetting
    {
        get => _appSettingGetter();
        set => _appSettingSetter(value!);
    }

    public void Attach(System.Windows.Controls.DataGrid? dataGrid)
    {
        if (dataGrid == null)
        {
            return;
        }

        _columns = dataGrid.Columns.ToArray();

        // The saved layout only matches a grid with exactly the expected number of columns, so any
        // other count throws.
        if (_columns.Length != _columnIndices.Length)
        {
            throw new ApplicationException(nameof(DataGridColumnsSettings));
        }

        var columnOrder = new Dictionary<int, int>();

        for (var i = 0; i < _columnIndices.Length; i++)
        {
            // Decodes a hidden entry back to its display index, so ordering ignores visibility.
            var columnIndex = _columnIndices[i] >= 0 ? _columnIndices[i] : ~_columnIndices[i];
            columnOrder.Add(i, columnIndex);
        }

        // Columns are placed from the lowest target display index upward. In WPF, assigning
        // DisplayIndex shifts other columns, and this order keeps earlier placements in position.
        foreach (var (i, _) in columnOrder.OrderBy(o => o.Value))
        {
            SetColumnIndexAndVisibility(_columns[i], _columnIndices[i]);
        }

        // Rereads the grid's actual state, so any indices the grid adjusted become what is stored.
        UpdateAppSetting();

        dataGrid.ColumnReordered += OnColumnReordered;
    }

    private static void SetColumnIndexAndVisibility(DataGridColumn column, int index)
    {
        if (index >= 0)
        {
            column.DisplayIndex = index;
            column.Visibility = System.Windows.Visibility.Visible;
        }
        else
        {
            column.DisplayIndex = ~index;
            column.Visibility = System.Windows.Visibility.Collapsed;
        }
    }

    public void Detach(System.Windows.Controls.DataGrid? dataGrid)
    {
        if (dataGrid == null)
        {
            return;
        }

        dataGrid.ColumnReordered -= OnColumnReordered;

        _columns = null;
    }

    private void OnColumnReordered(object? sender, DataGridColumnEventArgs e)
    {
        UpdateAppSetting();
    }

    /// <summary>
    /// For example, a collapsed column at DisplayIndex 0 gives -1.
    /// </summary>
    private static int GetColumnIndex(DataGridColumn column)
    {
        // Hidden columns are represented as negative index.
        return column.Visibility == System.Windows.Visibility.Visible
            ? column.DisplayIndex
            : ~column.DisplayIndex;
    }

    /// <summary>
    /// Reading returns true when the column is visible. Setting toggles the sign encoding, updates
    /// the column's visibility and saves the layout. Setting the current value changes nothing.
    /// </summary>
    public bool this[int i]
    {
        get => _columnIndices[i] >= 0;
        set
        {
            var currentIndex = _columnIndices[i];

            if ((currentIndex >= 0) == value)
            {
                // no change
                return;
            }

            _columnIndices[i] = ~currentIndex;

            _columns![i].Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            UpdateAppSetting();
        }
    }

    /// <summary>
    /// The saved setting is ignored when it is null or holds the wrong number of entries. Entries
    /// that fail to parse keep their default identity index.
    /// </summary>
    private void LoadAppSetting()
    {
        var setting = AppSetting;
        if (setting == null)
        {
            return;
        }

        var loaded = setting.Split(',');

        if (loaded.Length != _columnIndices.Length)
        {
            return;
        }

        for (var i = 0; i < _columnIndices.Length; i++)
        {
            if (int.TryParse(loaded[i], out var index))
            {
                _columnIndices[i] = index;
            }
        }
    }

    private void UpdateAppSetting()
    {
        for (var i = 0; i < _columnIndices.Length; i++)
        {
            _columnIndices[i] = GetColumnIndex(_columns![i]);
        }

        // For example, "0,-2,2" means column 1 is hidden at position 1, with the other two visible
        // in order.
        var columnIndices = string.Join(',', _columnIndices);

        AppSetting = columnIndices;
    }
}
