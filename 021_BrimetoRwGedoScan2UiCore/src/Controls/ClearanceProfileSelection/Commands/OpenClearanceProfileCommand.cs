/*
 * Opens a clearance profile read-only through a file dialog, adds it to the tool's available
 * profiles and selects it, with the command allowed only by a licence check.
 */
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Commands;

internal class OpenClearanceProfileCommand : CommandBase
{
    private readonly ClearanceProfileSelectionViewModel _tool;

    public OpenClearanceProfileCommand(ClearanceProfileSelectionViewModel tool) => _tool = tool;

    public override bool CanExecute(object parameter) => AppArmor.Check(202u);

    protected override void DoExecute(object parameter)
    {
        // Opened read-only: the profile is not copied into the user's clearance folder.
        var clearance = ProfileService.OpenClearanceProfileFromDialog(autoSave: false);
        if (clearance == null) return;

        var name = Path.GetFileName(clearance.Filename);
        if (name != null)
        {
            // Only the file name counts, compared case-insensitively under the current culture, so
            // reopening Profile.xml replaces an earlier profile.xml entry, even one from another
            // folder, instead of listing it twice.
            var existing = _tool.AvailableClearanceProfiles
                                .FirstOrDefault(f => string.Equals(name, Path.GetFileName(f.Filename), System.StringComparison.CurrentCultureIgnoreCase));

            if (existing != null)
                _tool.AvailableClearanceProfiles.Remove(existing);
        }

        _tool.AvailableClearanceProfiles.Add(clearance);
        _tool.SelectedClearanceProfile = clearance;
    }
}
