/*
 * Turns a collection of tree view item view models into a view sorted by Comparer, for binding a
 * tree's ItemsSource. Derived converters set Comparer; the view follows additions and removals of
 * an observable source and keeps them in order.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace Brimeto.Rw.Wpf.Core.Converters;

public abstract class TreeViewItemViewModelSortConverter : IValueConverter
{
    protected IComparer Comparer { get; set; }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not IList list)
            return value;

        return new ListCollectionView(list) { CustomSort = Comparer };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
