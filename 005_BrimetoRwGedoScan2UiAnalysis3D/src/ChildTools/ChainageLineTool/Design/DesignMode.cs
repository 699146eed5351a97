/*
 * Mode for tracks whose chainage comes from the design (laser application tracks). The design
 * chainage is shown as it is and is not edited here, so this mode never has unsaved changes.
 */
using Microsoft.Extensions.Logging;

using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Design;

internal sealed class DesignMode : ChainageLineToolModeBase<DesignMode>
{
    public DesignMode(ILogger logger)
        : base(logger)
    {
    }

    public override ChainageLineToolMode Mode => ChainageLineToolMode.Design;

    public override BSplineTrack CreateNewTrackWithUpdatedChainage() => Track;
}
