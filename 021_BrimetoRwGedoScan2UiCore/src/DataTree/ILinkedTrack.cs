/*
 * A track linked into a 3D analysis; GetTrackAsync fetches the B-spline within a file-system
 * timeout and may yield null, and IsPrimaryTrack is settable.
 */
using System;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface ILinkedTrack
{
    string Analysis3DHeader { get; }
    IAnalysis3D Parent { get; }

    string Name { get; }
    bool IsMeasurementTrajectory { get; }

    bool IsPrimaryTrack { get; set; }

    bool IsDisplayed { get; }
    Task<BSplineTrack?> GetTrackAsync(TimeSpan fileSystemTimeout);

    void SaveTrack();

    BSplineTrack? Track { get; }
}
