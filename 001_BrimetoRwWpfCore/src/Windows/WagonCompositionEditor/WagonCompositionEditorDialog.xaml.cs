/*
 * Opens the composition editor with an owner, defaulting to the application's main window. The
 * constructor binds a new WagonCompositionEditorViewModel, built from the name, the names already
 * in use and the initial wagons. GetWagonComposition builds a new WagonComposition from that view
 * model's wagons and name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;

namespace Brimeto.Rw.Wpf.Core.Windows.WagonCompositionEditor
{
    public partial class WagonCompositionEditorDialog
    {
        /// <summary>
        /// ViewModel stays null here, so GetWagonComposition throws.
        /// </summary>
        [Obsolete("Designer only")]
        public WagonCompositionEditorDialog()
        {
            InitializeComponent();
        }

        public WagonCompositionEditorDialog(Window owner, string[] existingNames)
            : this(owner, existingNames, string.Empty, Array.Empty<Wagon>())
        {
        }

        public WagonCompositionEditorDialog(Window owner, string[] existingNames, string name, params Wagon[] wagons)
        {
            InitializeComponent();
            Owner = owner ?? Application.Current.MainWindow;
            ViewModel = new WagonCompositionEditorViewModel(name, existingNames, wagons);
            DataContext = ViewModel;
        }

        public WagonCompositionEditorViewModel ViewModel { get; }

        public WagonComposition GetWagonComposition()
        {
            if (ViewModel == null)
            {
                throw new InvalidOperationException();
            }

            return new WagonComposition(ViewModel.WagonComposition.Wagons, ViewModel.Name);
        }

        private void ScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer sv = ScrollViewer;
            var totalWidth = sv.ExtentWidth;
            var viewWidth = sv.ViewportWidth;
            var hOffset = sv.HorizontalOffset;
            // Example: when the extent grows to 1200, a viewport of 800 and an offset of 350 leave 50, so the
            // view jumps to the right end. An offset of 395 leaves 5, so it stays where it is.
            if (e.ExtentWidthChange > 0 && totalWidth - viewWidth - hOffset > 10)
            {
                ScrollViewer.ScrollToRightEnd();
            }
        }
    }
}
