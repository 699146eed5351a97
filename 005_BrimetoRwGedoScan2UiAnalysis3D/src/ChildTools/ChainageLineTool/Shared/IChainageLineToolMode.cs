/*
 * One mode of the chainage line tool: it gets the active track, takes scan point clicks, draws its
 * markers and builds the track with the updated chainage that the save command stores.
 */
using System.Windows.Input;

using SharpGL;

using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ChainageLineTool.Shared;

public interface IChainageLineToolMode : System.ComponentModel.INotifyPropertyChanged
{
    ChainageLineToolMode Mode { get; }

    ILinkedTrack LinkedTrack { get; set; }

    bool HasUnsavedChanges { get; }

    ICommand SaveTrackWithUpdatedChainageCommand { get; }

    BSplineTrack CreateNewTrackWithUpdatedChainage();

    void OnScanPointClick(MeasurementViewModel measurement);

    void Draw(OpenGL gl, Point3D cameraOffset);
}
