/*
 * Removes the mode's selected custom profile and moves the selection to the entry that now holds
 * its position, or to the new last entry. ListenOn ties the command to the mode's SelectedProfile,
 * which CanExecute also reads, so the command needs both a selection and a passing AppArmor check.
 */
using System;
using System.Collections.ObjectModel;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Commands
{
    internal class RemoveCustomProfileCommand : CommandBase
    {
        private readonly MultipleCustomProfileViewModel _mode;

        public RemoveCustomProfileCommand(MultipleCustomProfileViewModel mode)
        {
            _mode = mode;
            ListenOn(mode, vm => vm.SelectedProfile);
        }

        private ObservableCollection<CustomProfileViewModel> CustomProfiles =>_mode.CustomProfiles;
        private CustomProfileViewModel SelectedProfile
        {
            get => _mode.SelectedProfile;
            set => _mode.SelectedProfile = value;
        }
        
        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(202u)
                   && SelectedProfile != null;
        }

        protected override void DoExecute(object parameter)
        {
            if(SelectedProfile != null){
                // The index is taken before the removal. Example: with 3 profiles and the last one
                // (index 2) removed, Count drops to 2, index is clamped to 1 and the new last
                // profile is selected. Removing the only profile gives index -1, and the selection
                // is not reassigned.
                var index = CustomProfiles.IndexOf(SelectedProfile);
                CustomProfiles.Remove(SelectedProfile);
                if(index >= CustomProfiles.Count)
                    index = CustomProfiles.Count - 1;

                if(index >= 0)
                    SelectedProfile = CustomProfiles[index];
            }
        }
    }
}
