/*
 * Defines a scan-point deletion mode that is drawn as an OpenGL object and is switched on and off
 * against a point-cloud view model. It reacts to picked scan points, raises SettingsChanged when
 * its settings change, and streams the deletion blocks for the given scan data.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints;

public interface IDeleteScanPointsMode : IOpenGlObject
{
    string DisplayName { get; }
    BSplineTrack? ActiveTrack { get; set; }
    bool HasErrors { get; }

    event EventHandler<EventArgs>? SettingsChanged;

    void Activate(PointCloud3DViewModel pointCloud3DViewModel);
    void Deactivate(PointCloud3DViewModel pointCloud3DViewModel);
    ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult, MeasurementViewModel measurement);

    /// <summary>
    /// The blocks are yielded asynchronously, so a caller can stop the enumeration early through
    /// the cancellation token.
    /// </summary>
    IAsyncEnumerable<DeletionBlock> EnumerateCloudsAsync(IEnumerable<DeletionScanDataSource> scanData, CancellationToken ct);
}
