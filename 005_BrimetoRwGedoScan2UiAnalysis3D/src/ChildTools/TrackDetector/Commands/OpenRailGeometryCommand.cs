/*
 * Loads a rail profile through a file dialog, replaces any profile with the same name in the
 * settings list and selects the loaded profile.
 */
using System;
using System.Linq;

using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Commands
{
    public class OpenRailGeometryCommand : CommandBase
    {
        public OpenRailGeometryCommand(TrackDetectorSettingsViewModel settings)
        {
            Settings = settings;
        }

        public TrackDetectorSettingsViewModel Settings { get; }

        protected override void DoExecute(object parameter)
        {
            RailGeometry? railGeo = ProfileService.OpenRailFigureFromDialog();
            // Cancelling the dialog leaves both the list and the selection untouched.
            if (railGeo == null)
                return;

            var cln = Settings.RailGeometries;

            // Names are compared ignoring case. The matches are copied with ToArray before
            // removal, so the collection is not changed while it is being enumerated.
            foreach (RailGeometry standardProfile in cln.Where(w => string.Equals(w.Name, railGeo.Name, StringComparison.OrdinalIgnoreCase))
                                                        .ToArray())
            {
                cln.Remove(standardProfile);
            }

            cln.Add(railGeo);
            Settings.RailGeometry = railGeo;
        }
    }
}
