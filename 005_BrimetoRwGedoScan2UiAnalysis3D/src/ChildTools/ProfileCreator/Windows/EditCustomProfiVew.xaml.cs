/*
 * Modal dialog for entering the station and thickness of a custom profile. Each static Show method
 * builds an EditCustomProfileViewModel, either fresh or copied from an existing profile. It then
 * shows the dialog centred on the main window or placed left of a screen point. It returns a new
 * profile only when OK was accepted, and null otherwise.
 */
using System.Windows;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Windows
{
    /// <summary>
    /// Interaction logic for EditCustomProfileView.xaml
    /// </summary>
    public partial class EditCustomProfileView
    {
        private readonly EditCustomProfileViewModel? _vm;

        /// <summary>
        /// Fixed width used by both constructors and by the positioning, which puts the dialog's
        /// right edge at the given point.
        /// </summary>
        public static double DialogWidth => 300;

        public static CustomProfileViewModel? ShowAddDialog(BSplineTrack track)
        {
            var vm = new EditCustomProfileViewModel(track!);
            var dlg = new EditCustomProfileView(vm)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            return dlg.ShowDialog() == true ? vm.CreateCustomProfile() : null;
        }

        public static CustomProfileViewModel? ShowAddDialog(BSplineTrack track, Point leftOfScreenPos)
        {
            var vm = new EditCustomProfileViewModel(track!);
            var dlg = new EditCustomProfileView(vm);
            SetDialogPositionLeftOf(dlg, leftOfScreenPos);
            return dlg.ShowDialog() == true ? vm.CreateCustomProfile() : null;
        }

        public static CustomProfileViewModel? ShowEditDialog(BSplineTrack track, CustomProfileViewModel edit)
        {
            var vm = new EditCustomProfileViewModel(track!, edit);
            var dlg = new EditCustomProfileView(vm)
            {
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            return dlg.ShowDialog() == true ? vm.CreateCustomProfile() : null;
        }

        public static CustomProfileViewModel? ShowEditDialog(BSplineTrack track, CustomProfileViewModel edit, Point leftOfScreenPos)
        {
            var vm = new EditCustomProfileViewModel(track!, edit);
            var dlg = new EditCustomProfileView(vm);
            SetDialogPositionLeftOf(dlg, leftOfScreenPos);
            return dlg.ShowDialog() == true ? vm.CreateCustomProfile() : null;
        }

        /// <summary>
        /// Puts the right edge at the point's X and the top at its Y, then pushes the dialog back
        /// inside the virtual screen. X 150 gives left -150, which is clamped to 0. X 2000 on a
        /// 1920-wide screen gives 1700, and since 1700 + 300 exceeds 1920 it becomes 1620.
        /// </summary>
        private static void SetDialogPositionLeftOf(Window dlg, Point screenPoint)
        {
            // Without Manual, WPF would place the window by its startup location instead of Top
            // and Left.
            dlg.WindowStartupLocation = WindowStartupLocation.Manual;

            var screenWidth = SystemParameters.VirtualScreenWidth;
            var screenHeight = SystemParameters.VirtualScreenHeight;

            // bounds right and left
            var left = screenPoint.X - DialogWidth;
            if (left < 0)
                left = 0;
            else if (left + DialogWidth > screenWidth)
                left = screenWidth - DialogWidth;

            // bounds top; the bottom is bounded once the window has loaded
            var top = screenPoint.Y;
            if (top < 0)
                top = 0;

            dlg.Top = top;
            dlg.Left = left;

            // ActualHeight is only known once the window has been laid out, so the bottom bound is
            // applied again when it has loaded.
            dlg.Loaded += (s, e) =>
            {
                if (dlg.Top + dlg.ActualHeight > screenHeight)
                    dlg.Top = screenHeight - dlg.ActualHeight;
            };
        }


        /// <summary>
        /// Without a view model _vm stays null, so OK does nothing in this instance.
        /// </summary>
        [Obsolete("Designer only")]
        public EditCustomProfileView()
        {
            InitializeComponent();
            Width = DialogWidth;
        }

        public EditCustomProfileView(EditCustomProfileViewModel vm)
        {
            InitializeComponent();
            Width = DialogWidth;
            // CenterOwner centres the dialog on this owner window.
            Owner = Application.Current.MainWindow;
            _vm = vm;
            DataContext = vm;

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Puts the cursor in the station box with its text selected, so typing replaces it.
            InitialFocus.FocusAndSelectAll();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (_vm == null)
                return;

            // Only Chainage is validated explicitly, but HasErrors covers every property that has
            // errors.
            _vm.ValidateProperty(nameof(EditCustomProfileViewModel.Chainage));
            if (_vm.HasErrors) return;

            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
