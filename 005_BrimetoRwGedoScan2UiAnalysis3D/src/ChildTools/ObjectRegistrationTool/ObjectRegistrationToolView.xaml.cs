/*
 * Connects the line grid to the ObjectRegistrationTool in its DataContext. It finds the select-all
 * checkbox among the control's resources and moves the tool's column settings from the old context
 * to the new one. It copies every grid selection into SelectedShapes and centers the view on the
 * first selected shape. A click on select-all changes the grid selection in bulk, then runs the
 * selection handler once by hand with null event args.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool
{
    /// <summary>
    /// Interaction logic for ObjectRegistrationToolView.xaml
    /// </summary>
    public partial class ObjectRegistrationToolView : UserControl
    {
        private readonly CheckBox _selectAllCheckbox;

        public ObjectRegistrationToolView()
        {
            InitializeComponent();
            // Single throws unless exactly one resource entry holds a CheckBox, so adding a second
            // CheckBox resource breaks construction.
            var entry = Resources.OfType<System.Collections.DictionaryEntry>()
                                 .Single(s => s.Value is CheckBox);
            _selectAllCheckbox = (CheckBox)entry.Value;

            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaching from the old tool before attaching to the new one keeps the column
            // settings bound to only one tool at a time.
            if (e.OldValue is ObjectRegistrationTool oldValue)
            {
                oldValue.ColumnsSettings.Detach(DataGrid);
            }

            if (e.NewValue is ObjectRegistrationTool newValue)
            {
                newValue.ColumnsSettings.Attach(DataGrid);
            }
        }

        private void DataGrid_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is DataGrid table) || !(DataContext is ObjectRegistrationTool dataView))
            {
                return;
            }

            var selectedItems = table.SelectedItems.Cast<ShapeRepresentation>().ToArray();

            // The list is cleared and refilled, so SelectedShapes always matches the grid's
            // selection in the grid's selection order.
            dataView.SelectedShapes.Clear();
            foreach (var item in selectedItems)
            {
                dataView.SelectedShapes.Add(item);
            }

            if (selectedItems.Length >= 1)
            {
                dataView.CenterOnSelectedShape(selectedItems[0]);
            }

            // Null args come only from SelectAllCheckBox_OnClick, which leaves the checkbox state
            // the user just clicked; for a real change, e.g. 3 of 5 rows selected, the box becomes
            // indeterminate (null).
            if (e != null)
            {
                var totalItems = dataView.ShapeRepresentations.Count;
                var selectedCount = selectedItems.Length;

                _selectAllCheckbox.IsChecked = selectedCount switch
                {
                    0 => false,
                    _ when selectedCount != totalItems => null,
                    _ => true
                };
            }
        }

        private void SelectAllCheckBox_OnClick(object sender, RoutedEventArgs e)
        {
            // A click that leaves the box indeterminate is ignored.
            if (!(sender is CheckBox checkBox) || !checkBox.IsChecked.HasValue)
            {
                return;
            }

            // Detached so that adding rows one at a time doesn't run the handler and recenter the
            // view for every row.
            DataGrid.SelectionChanged -= DataGrid_OnSelectionChanged;

            DataGrid.SelectedItems.Clear();
            if (checkBox.IsChecked.GetValueOrDefault())
            {
                foreach (var item in DataGrid.Items)
                {
                    DataGrid.SelectedItems.Add(item);
                }
            }

            DataGrid.SelectionChanged += DataGrid_OnSelectionChanged;
            DataGrid_OnSelectionChanged(DataGrid, null);
        }
    }
}
