/*
 * Code-behind for the point list: it copies the list's selected rows into the
 * OverheadLinePointList data context and sorts the list's default collection view when a column
 * header is clicked. Header clicks bubble up to the ListView as Click events. The click handler
 * chooses a sort direction, and Sort turns the header's localized text into the name of the
 * property to sort by. The last clicked header and its direction are kept between clicks, so
 * clicking the same header again reverses the order.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineAnalysis
{
    public partial class OverheadLinePointListView
    {
        // https://stackoverflow.com/questions/9711329/how-to-implement-sorting-in-a-wpf-listview
        private GridViewColumnHeader _lastHeaderClicked = null;
        private ListSortDirection _lastDirection = ListSortDirection.Ascending;

        public OverheadLinePointListView()
        {
            InitializeComponent();
        }

        private void PointList_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns without change unless the data context is an OverheadLinePointList, so
            // selections made under any other context are ignored.
            if (!(sender is ListView senderListView) ||
                DataContext as OverheadLinePointList == null)
            {
                return;
            }

            var pointList = DataContext as OverheadLinePointList;
            // Replaces the stored selection with an array of the whole current selection instead
            // of adding to it.
            pointList.SelectedTrackPoints = senderListView.SelectedItems.Cast<OverheadLineTrackPoint>().ToArray();
        }

        private void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            // The Padding header is the empty area to the right of the last column, so clicking it
            // sorts nothing.
            if (headerClicked == null || headerClicked.Role == GridViewColumnHeaderRole.Padding)
            {
                return;
            }

            ListSortDirection direction;
            // Example: the first click on Station sorts ascending, a second click sorts
            // descending, and a click on another column starts again at ascending.
            if (!ReferenceEquals(headerClicked, _lastHeaderClicked))
            {
                direction = ListSortDirection.Ascending;
            }
            else
            {
                direction = _lastDirection == ListSortDirection.Ascending
                    ? ListSortDirection.Descending
                    : ListSortDirection.Ascending;
            }

            var header = headerClicked.Column.Header as string;
            Sort(header, direction);

            _lastHeaderClicked = headerClicked;
            _lastDirection = direction;
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView = CollectionViewSource.GetDefaultView(lvTrackPoints.ItemsSource);

            // The header text is compared with each localized title in turn and replaced by the
            // bound property name. A header that matches none of them is used unchanged as the
            // property path.
            if (sortBy.Equals(Localizer.Get("RegisteredPoints/PointNumberShort")))
            {
                sortBy = "PointNumber";
            }
            if (sortBy.Equals(Localizer.Get("RegisteredPoints/Code")))
            {
                sortBy = "Type";
            }
            if (sortBy.Equals(Localizer.Get("OverheadLineTool/OffsetQ")))
            {
                sortBy = "OffsetLateral";
            }
            if (sortBy.Equals(Localizer.Get("OverheadLineTool/OffsetH")))
            {
                sortBy = "OffsetHeight";
            }
            if (sortBy.Equals(Localizer.Get("Common/Station")))
            {
                sortBy = "InternalStation";
            }

            // Clearing first leaves only one sort key, so a new column replaces the previous sort
            // instead of acting as a tie-breaker.
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }
    }
}
