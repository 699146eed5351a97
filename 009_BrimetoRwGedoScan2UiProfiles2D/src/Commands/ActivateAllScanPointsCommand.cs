/*
 * Restores every deactivated point of the active profile entries, clears what is stored for them,
 * and redraws the plot once; it is enabled only when AppArmor.Check passes and no toolbar tool is
 * active.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using Brimeto.Rw.OxyPlotExtensions;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.Ui.Core.License;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands;

/// <summary>
/// Activates all previously deactivated points.
/// </summary>
public class ActivateAllScanPointsCommand : CommandBase
{
    private readonly Profile2DTool _viewModel;

    /// <summary>
    /// Initializes a new instance of the <see cref="ActivateAllScanPointsCommand"/> class.
    /// </summary>
    /// <param name="profile2DTool">The 2D-profile ViewModel.</param>
    public ActivateAllScanPointsCommand(Profile2DTool profile2DTool)
    {
        _viewModel = profile2DTool;
        // Re-evaluates CanExecute whenever ClickedToolbarButton changes, so the command becomes
        // unavailable while a toolbar tool is in use.
        ListenOn(profile2DTool, p => p.ClickedToolbarButton);
    }

    /// <inheritdoc/>
    public override bool CanExecute(object? parameter)
    {
        if (!AppArmor.Check(202u))
        {
            return false;
        }

        return _viewModel.ClickedToolbarButton == ClickedToolbarButton.None;
    }

    /// <inheritdoc/>
    protected override void DoExecute(object? parameter)
    {
        if (_viewModel.Plot == null)
        {
            return;
        }

        var helper = new OxyPlotHelper(_viewModel.Plot);
        // Export entries among the active profiles are skipped and keep their points and stored
        // data.
        foreach (var profile in _viewModel.Plot.ActiveProfiles)
        {
            if (profile is IProfile2DEntry entry)
            {
                helper.ResetDeactivatedPoints(entry);
                // Deletes the stored data for this profile entry by type and id, after the
                // in-memory reset.
                ScanOfficeDatabase.DeleteDeactivatedPoints((int)EntryType.Profile, entry.ProfileEntryID);
            }
        }

        // Redraws once after all entries are reset, not once per entry.
        _viewModel.Plot.RePlot(true);
    }
}
