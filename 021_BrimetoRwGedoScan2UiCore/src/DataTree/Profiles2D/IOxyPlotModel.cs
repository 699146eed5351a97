/*
 * Plot-facing view of one 2D section: point count, all and deactivated points, a settable OxyPlot
 * model, section header metadata, local station and a settable clearance profile string.
 */
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Projections;
using OxyPlot;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;

/// <summary>
/// Handles a single 2D profile or export data to be displayed with OxyPlot.
/// Contains points and can return full loaded scan sections.
/// </summary>
public interface IOxyPlotModel
{
    long PointCount { get; }

    PlotModel? PlotModel { get; set; }

    ScanSectionHeader Metadata { get; }

    /// <summary>
    /// TryGetLoadedSection returns only what is already loaded, without waiting; this call returns
    /// the full section, reporting integer progress and honouring cancellation.
    /// </summary>
    ValueTask<ScanSection> GetFullSectionAsync(IProgress<int>? progressCallback, CancellationToken ct);

    bool TryGetLoadedSection(out ScanSection? section);

    /// <summary>
    ///  Contains all points, including the ones which were deactivated by the user.
    /// </summary>
    ScanSectionPoint[] AllPoints { get; }

    /// <summary>
    /// Contains points which were deactivated by the user.
    /// </summary>
    public ScanSectionPoint[] DeactivatedPoints { get; set; }

    double LocalStation { get; }

    string? ClearanceProfile { get; set; }
}
