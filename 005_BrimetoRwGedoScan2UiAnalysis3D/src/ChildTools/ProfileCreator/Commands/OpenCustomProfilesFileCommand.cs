/*
 * Replaces the mode's whole custom profile list with the profiles read from a CSV file the user
 * picks. DoExecute asks for the file, clears the collection and adds each profile that
 * LoadFromFile yields, with the mode's MonitorCollectionChanges flag turned off for that time.
 * LoadFromFile reads the values in the current distance unit's ASCII export style, places each row
 * on the mode's track and updates it against that track before yielding it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.GedoScan2.IO.Profiles;
using Brimeto.Rw.IO.CsvFiles;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Commands
{
    internal class OpenCustomProfilesFileCommand : CommandBase
    {
        private readonly MultipleCustomProfileViewModel _mode;
        
        public OpenCustomProfilesFileCommand(MultipleCustomProfileViewModel mode)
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
            string filename;
            // A cancelled dialog returns before anything is cleared, so the current list stays as
            // it was.
            if(!Dialogs.OpenFile("Comma Separated Files|*.csv", out filename))
                return;

            try{
                // The finally block turns monitoring back on even when reading or parsing the file
                // throws.
                _mode.MonitorCollectionChanges = false;

                // LoadFromFile is an iterator, so the file is opened only when this loop starts,
                // after the clear; an exception while reading leaves the list holding only the
                // profiles added so far.
                CustomProfiles.Clear();
                foreach(var profile in LoadFromFile(filename))
                    CustomProfiles.Add(profile);
            }
            finally{
                _mode.MonitorCollectionChanges = true;
            }
        }

        private IEnumerable<CustomProfileViewModel> LoadFromFile(string filename)
        {
            // This is the same ASCII export style that the measurement tool uses for copying to
            // the clipboard.
            var displayStyle = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance);
            using(var reader = new CustomProfileCsvStreamReader(filename, displayStyle)){
                foreach(var profile in reader.ReadCsvItems()){
                    // Each profile is converted to a global station on the mode's track, and
                    // Update must run against that track before the view model is handed out.
                    var vm = new CustomProfileViewModel(profile.ToGlobalStation(Track), profile.Thickness);
                    vm.Update(Track);
                    yield return vm;
                }
            }
        }
    }
}
