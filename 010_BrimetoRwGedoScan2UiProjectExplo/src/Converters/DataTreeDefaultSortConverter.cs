/*
 * Sorts data tree nodes only by header text, comparing the headers of the two items with
 * AlphanumericStringComparer. An item that is not an ITreeViewItemViewModel does not throw; it
 * passes a null header into the comparison.
 */
using System.Collections;
using Brimeto.Rw.Core.Sorting;
using Brimeto.Rw.Wpf.Core.Converters;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Converters
{
    public class DataTreeDefaultSortConverter : TreeViewItemViewModelSortConverter
    {
        public DataTreeDefaultSortConverter()
        {
            Comparer = new HeaderComparer();
        }

        private class HeaderComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                ITreeViewItemViewModel viewModel1 = x as ITreeViewItemViewModel;
                ITreeViewItemViewModel viewModel2 = y as ITreeViewItemViewModel;
                string header1 = viewModel1?.Header;
                string header2 = viewModel2?.Header;
                return AlphanumericStringComparer.CompareStrings(header1, header2);
            }
        }
    }
}
