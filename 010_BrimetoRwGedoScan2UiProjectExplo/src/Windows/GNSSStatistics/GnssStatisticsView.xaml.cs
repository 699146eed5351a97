/*
 * Colours the fix-point list: rows whose item is a reference point turn green and get a tooltip.
 * Rows are recoloured when the list loads and whenever the current view model raises
 * ReferencePointsChanged. The plan plot's axes are also reset once that plot has loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using OxyPlot.Wpf;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GNSSStatistics
{
    /// <summary>
    /// Interaktionslogik für GnssStatisticsView.xaml
    /// </summary>
    public partial class GnssStatisticsView
    {
        private GnssStatisticsViewModel _viewModel;

        public GnssStatisticsView()
        {
            InitializeComponent();
            LateralPlot.Loaded += OnPlotLoaded;
            DataContextChanged += OnDataContextChanged;
            ListView.Loaded += OnReferencePointsChanged;
        }

        /// <summary>
        /// Keeps exactly one subscription. A null context is ignored, and the previous view model
        /// is detached before the new one is attached. The cast throws for any other context type.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null)
            {
                return;
            }

            if (_viewModel != null)
            {
                _viewModel.ReferencePointsChanged -= OnReferencePointsChanged;
            }
            _viewModel = (GnssStatisticsViewModel)e.NewValue;
            _viewModel.ReferencePointsChanged += OnReferencePointsChanged;
        }

        private void OnReferencePointsChanged(object sender, EventArgs e)
        {
            UpdateColoring();
        }

        private void OnPlotLoaded(object sender, RoutedEventArgs e)
        {
            LateralPlot?.ActualModel?.ResetAllAxes();
        }

        public void UpdateColoring()
        {
            // Invoke runs the loop synchronously on the UI thread, so the event may be raised from
            // any thread. Items without a generated container, such as rows not yet realized, are
            // skipped and keep their old look.
            Application.Current.Dispatcher.Invoke(() =>
            {
                foreach (GnssFixPointViewModel item in ListView.Items)
                {
                    var listViewItem = ListView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                    if (listViewItem != null)
                    {
                        listViewItem.Background = item.IsRefPoint ? Brushes.LawnGreen : SystemColors.WindowBrush;
                        listViewItem.ToolTip = item.IsRefPoint ? Localizer.Get("SynchronizationSettingsDialog/PointUsedForIMUFit") : null;
                    }
                }
            });
        }
    }
}
