/*
 * Fills the manager with two fixed sample compositions of default wagons, giving the designer data
 * to show.
 */
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Wpf.Core.Windows.WagonEditor;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic;

// ReSharper disable once InconsistentNaming
// ReSharper disable once ClassNeverInstantiated.Global
#pragma warning disable CS0419 
public class DesignWagonsManagerViewModel: WagonsManagerViewModel
{
    /// <summary>
    /// Static fields initialise in textual order, so each wagon built from the one before it finds
    /// that one already set; the first wagon of each chain gets null.
    /// </summary>
    static internal Wagon WagPull = WagonBaseType.PullOnly.GetDefaultWagon(null);
    static internal Wagon WagStd = WagonBaseType.Standard.GetDefaultWagon(WagPull);
    static internal Wagon WagPush = WagonBaseType.PushOnly.GetDefaultWagon(WagStd);
    static internal Wagon WagJaF = WagonBaseType.JacobsFront.GetDefaultWagon(null);
    static internal Wagon WagJaB = WagonBaseType.JacobsBoth.GetDefaultWagon(WagJaF);
    static internal Wagon WagJaR = WagonBaseType.JacobsRear.GetDefaultWagon(WagJaB);

    public DesignWagonsManagerViewModel()
    {
        // Each composition takes its wagon list and a display name.
        Compositions.Add(new ([WagPull, WagStd, WagPush], "Mal so"));
        Compositions.Add(new ([WagJaF, WagJaB, WagJaR], "Jacobsdrehgestelle sind toll"));
    }
}
#pragma warning restore CS0419
