/*
 * Defers creation of the point cloud 3D view until the dispatcher is idle after the first load,
 * and shows a wait cursor on the main window until that view raises its own Loaded event.
 * ActivateSde3DView swaps the loading placeholder for the shared point cloud view and binds that
 * view's DataContext to the PointCloud3DViewModel property of this control's DataContext. Whenever
 * the control becomes visible again, a point cloud view that reports itself disposed is removed
 * and a new one is activated the same way.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.Helper3DViews;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D
{
    public partial class Analysis3DToolView
    {
        private static readonly ILog Logger = LogManager.GetLogger(nameof(Analysis3DToolView));

        public Analysis3DToolView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            MouseMove += SideWindow.OnMouseMove;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing keeps the setup to the first load even if the control is unloaded and
            // loaded again.
            Loaded -= OnLoaded;

            IsVisibleChanged += OnIsVisibleChanged;
            
            ShowWaitCursor();
            // ApplicationIdle priority lets the wait cursor and the rest of the UI render before
            // the heavy view is created.
            Dispatcher.BeginInvoke(new Action(ActivateSde3DView), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        private void ActivateSde3DView()
        {
            // Guards against adding a second point cloud view when one is already in the grid.
            var pointCloudRenderView3D = Grid.Children.OfType<PointCloud3DView>().Any();
            if (pointCloudRenderView3D) 
                return;
            
            Logger.Info($"Initializing SDE 3D View...");

            var pcView = PointCloud3DView.GetPrimaryInstance(false);
            pcView.Loaded += PointCloud3DViewOnLoaded;
            
            // After the first activation the placeholder is already gone, so a later rebuild skips
            // the removal.
            if (Grid.Children.Contains(LoadingPanel))
            {
                Grid.Children.Remove(LoadingPanel);
            }

            Grid.Children.Add(pcView);
            pcView.SetBinding(DataContextProperty, new System.Windows.Data.Binding(nameof(Analysis3DTool.PointCloud3DViewModel)));
        }

        private static void PointCloud3DViewOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            ((PointCloud3DView)sender).Loaded -= PointCloud3DViewOnLoaded;
            
            RemoveWaitCursor();

            Logger.Info($"SDE 3D View initialized");
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                return;
            }

            var pointCloudRenderView3D = Grid.Children.OfType<PointCloud3DView>().SingleOrDefault();
            // Only a view whose IsDisposed is true is rebuilt; a missing view gives null and a
            // live one gives false, and both leave the grid unchanged.
            if (pointCloudRenderView3D?.IsDisposed != true)
            {
                return;
            }

            ShowWaitCursor();
            // The disposed view must leave the grid first, or the check at the start of
            // ActivateSde3DView would find it and skip the rebuild.
            Grid.Children.Remove(pointCloudRenderView3D);
            ActivateSde3DView();
        }

        private static void ShowWaitCursor()
        {
            if (Application.Current?.MainWindow is { } mainWindow)
            {
                mainWindow.Cursor = Cursors.Wait;
            }
        }

        private static void RemoveWaitCursor()
        {
            if (Application.Current?.MainWindow is { } mainWindow)
            {
                mainWindow.Cursor = null;
            }
        }
    }
}
