/*
 * Edits the selected custom profile through a dialog and puts the result back so the list stays
 * sorted by internal station. The command is available only while a profile is selected, and
 * cancelling the dialog leaves the list untouched.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Commands
{
    internal class EditCustomProfileCommand : CommandBase
    {
        private readonly MultipleCustomProfileViewModel _mode;

        public EditCustomProfileCommand(MultipleCustomProfileViewModel mode)
        {
            _mode = mode;
            // Listens on SelectedProfile, which CanExecute depends on.
            ListenOn(mode, vm => vm.SelectedProfile);
        }

        private ObservableCollection<CustomProfileViewModel> CustomProfiles => _mode.CustomProfiles;
        private CustomProfileViewModel SelectedProfile => _mode.SelectedProfile;
        private BSplineTrack Track => _mode.Track;

        public override bool CanExecute(object parameter)
        {
            return
                AppArmor.Check(202u) &&
                SelectedProfile != null;
        }

        protected override void DoExecute(object parameter)
        {
            var selected = SelectedProfile;
            if (selected == null)
                return;

            var profile = ShowDialogRelativeTo(parameter as Visual, selected);
            if (profile == null)
                return;

            // The old entry is removed before reinsertion because a changed station may move it.
            // With 10, 20, 30 and 20 edited to 35, the profile ends up last.
            CustomProfiles.Remove(selected);

            // Same ordering rule as when adding: the profile goes before the first strictly
            // greater station and after any equal ones.
            for (var i = 0; i < CustomProfiles.Count; i++)
                if (CustomProfiles[i].InternalStation > profile.InternalStation)
                {
                    CustomProfiles.Insert(i, profile);
                    return;
                }

            CustomProfiles.Add(profile);
        }

        private CustomProfileViewModel ShowDialogRelativeTo(Visual element, CustomProfileViewModel selected)
        {
            if (element != null)
            {
                var position = element.PointToScreen(new Point(0, 0));
                // The dialog opens at the element's top-left screen position, prefilled from the
                // selected profile.
                return EditCustomProfileView.ShowEditDialog(Track, selected, position);
            }

            return EditCustomProfileView.ShowEditDialog(Track, selected);
        }
    }
}
