/*
 * Adds a custom profile to the mode's list through a dialog and keeps the list sorted by internal
 * station. After the first successful add, the next dialog opens as an edit of a fresh copy of the
 * last added profile's global station and thickness, so consecutive profiles can be entered
 * quickly.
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
    internal class AddCustomProfileCommand : CommandBase
    {
        private readonly MultipleCustomProfileViewModel _mode;
        /// <summary>
        /// Set only after a valid dialog result; it seeds the preset for the next add.
        /// </summary>
        private CustomProfileViewModel _previouslyAddedItem;

        public AddCustomProfileCommand(MultipleCustomProfileViewModel mode)
        {
            _mode = mode;
        }

        private ObservableCollection<CustomProfileViewModel> CustomProfiles => _mode.CustomProfiles;
        private BSplineTrack Track => _mode.Track;

        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(202u);
        }

        protected override void DoExecute(object parameter)
        {
            var profile = ShowDialogRelativeTo(parameter as Visual);
            // A cancelled or invalid result leaves both the list and the preset unchanged.
            if (profile == null || !profile.IsValid)
                return;

            _previouslyAddedItem = profile;

            // Inserts before the first profile with a strictly greater internal station, so equal
            // stations go after existing ones. With 10, 20, 30, a new 20 lands at index 2.
            for (var i = 0; i < CustomProfiles.Count; i++)
                if (CustomProfiles[i].InternalStation > profile.InternalStation)
                {
                    CustomProfiles.Insert(i, profile);
                    return;
                }

            CustomProfiles.Add(profile);
        }

        private CustomProfileViewModel ShowDialogRelativeTo(Visual element)
        {
            var copyFromPrevious = GetPresetFromLastAddOperation();
            if (element != null)
            {
                // The dialog is placed at the screen position of the invoking element's top-left
                // corner.
                var position = element.PointToScreen(new Point(0, 0));
                return copyFromPrevious != null
                    ? EditCustomProfileView.ShowEditDialog(Track, copyFromPrevious, position)
                    : EditCustomProfileView.ShowAddDialog(Track, position);
            }

            return copyFromPrevious != null
                ? EditCustomProfileView.ShowEditDialog(Track, copyFromPrevious)
                : EditCustomProfileView.ShowAddDialog(Track);

        }

        private CustomProfileViewModel GetPresetFromLastAddOperation()
        {
            if (_previouslyAddedItem == null)
                return null;
            // A new instance, so editing the preset cannot alter the profile already in the list.
            return new CustomProfileViewModel(_previouslyAddedItem.GlobalStation, _previouslyAddedItem.Thickness);
        }
    }
}
