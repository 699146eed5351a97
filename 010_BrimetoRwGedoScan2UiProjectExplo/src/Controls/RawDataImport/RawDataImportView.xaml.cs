/*
 * Keeps the select-all CheckBox in step with the rows and handles pasting into the two directory
 * boxes. On load, it hooks every row added to Measurements, refreshes the view model and syncs the
 * CheckBox once; a change of either folder refreshes the view model again. Any row property change recomputes the CheckBox as checked, unchecked or
 * indeterminate. Clicking the CheckBox writes its value to every row in ValidMeasurements, with
 * recomputation suppressed by _isUpdating during the loop.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.RawDataImport
{
    public partial class RawDataImportView
    {
        private bool _isUpdating;

        public RawDataImportView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is RawDataImportViewModel vm)
            {
                // The handler is subscribed before RefreshAsync, so rows added during the refresh
                // get their PropertyChanged handler. The call afterwards syncs the CheckBox once
                // the refresh has finished.
                vm.Measurements.CollectionChanged -= MeasurementsOnCollectionChanged;
                vm.Measurements.CollectionChanged += MeasurementsOnCollectionChanged;
                // A folder typed into either box is listed as soon as the binding writes it.
                vm.PropertyChanged -= ViewModelOnPropertyChanged;
                vm.PropertyChanged += ViewModelOnPropertyChanged;

                await vm.RefreshAsync();

                RowOnIsCheckedChanged(null, null);
            }
        }

        private async void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName is nameof(RawDataImportViewModel.GedoProjectDirectory) or nameof(RawDataImportViewModel.ScansDirectory))
            {
                await ((RawDataImportViewModel)sender).RefreshAsync();
            }
        }

        private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
        {
            CheckAllForImport(true);
        }

        private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
        {
            CheckAllForImport(false);
        }

        private void CheckAllForImport(bool value)
        {
            if (!(DataContext is RawDataImportViewModel ctx))
            {
                return;
            }

            // Suppresses the per-row recomputation while the loop runs, so the CheckBox keeps the
            // value the user clicked instead of flickering to indeterminate. No recomputation
            // follows the loop.
            _isUpdating = true;

            foreach (var entry in ctx.ValidMeasurements)
            {
                entry.IsCheckedForImport = value;
            }

            _isUpdating = false;
        }

        private void MeasurementsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (RawDataImportEntryViewModel oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= RowOnIsCheckedChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (RawDataImportEntryViewModel newItem in e.NewItems)
                {
                    newItem.PropertyChanged += RowOnIsCheckedChanged;
                }
            }

            UpdateCheckAllButtonState();
        }
        
        /// <summary>
        /// Runs on any property change of a row, not only IsCheckedForImport. It is also called
        /// with null arguments after loading.
        /// </summary>
        private void RowOnIsCheckedChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateCheckAllButtonState();
        }

        private void UpdateCheckAllButtonState()
        {
            if (_isUpdating)
            {
                return;
            }

            if (!(DataContext is RawDataImportViewModel ctx))
            {
                return;
            }

            var rows = ctx.ValidMeasurements;
            // With no valid rows, the CheckBox is shown unchecked.
            if (!rows.Any())
            {
                ImportAllCheckBox.IsChecked = false;
                return;
            }

            // One checked and one unchecked row fall to the else branch and set null, the
            // indeterminate state, even though IsThreeState is false. True or false is set only
            // when every row already matches, so the Checked or Unchecked handler this raises
            // changes no row.
            var hasChecked = rows.Any(a => a.IsCheckedForImport);
            var hasUnchecked = rows.Any(a => !a.IsCheckedForImport);
            if (!hasChecked && hasUnchecked)
            {
                ImportAllCheckBox.IsChecked = false;
            }
            else if (hasChecked && !hasUnchecked)
            {
                ImportAllCheckBox.IsChecked = true;
            }
            else
            {
                ImportAllCheckBox.IsChecked = null;
            }
        }

        private void TextBoxOnPasting(object sender, DataObjectPastingEventArgs e)
        {
            // The default paste is always cancelled. Pasted text replaces the whole bound property
            // instead of being inserted at the caret, and non-text or blank clipboard content is
            // dropped.
            e.Handled = true;
            e.CancelCommand();

            var data = e.DataObject;

            if (!(sender is TextBox tb) ||
                !(DataContext is RawDataImportViewModel ctx) ||
                data is null)
            {
                return;
            }

            var typeText = typeof(string);
            if (!data.GetDataPresent(typeText))
            {
                return;
            }

            var text = (string)data.GetData(typeText);
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // The TextBox name selects the property. The view model is written directly instead of
            // through the binding; the property change refreshes it.
            switch (tb.Name)
            {
                case nameof(TbProjectDir):
                    ctx.GedoProjectDirectory = text;
                    break;

                case nameof(TbScansDir):
                    ctx.ScansDirectory = text;
                    break;

                default:
                    return;
            }
        }
    }
}
