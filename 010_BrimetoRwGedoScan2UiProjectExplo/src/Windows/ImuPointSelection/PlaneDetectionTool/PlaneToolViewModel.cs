/*
 * Wraps a PlaneHandler for the plane-picking step. Each picking update goes to the handler;
 * afterwards the tool takes the handler's current display object and, when a plane exists,
 * recomputes the target point from the plane and the lateral and height offsets in the settings.
 * SelectedLocalPoint later reads Plane, PlaneObject, Target and the track from this instance, so
 * it sees whatever the last UpdateAsync left. Draw only forwards to the last display object taken
 * from the handler.
 */
using System.Threading.Tasks;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.PlaneDetectionTool
{
    public class PlaneToolViewModel : ViewModelBase, IOpenGlObject
    {
        public PlaneToolViewModel(PlaneMode settings, PointCloud3DViewModel pointCloud, BSplineTrack track)
        {
            PlaneHandler = new PlaneHandler(settings) { PointCloud3D = pointCloud, CurrentTrack = track };
        }

        /// <summary>
        /// Handler for detecting or loading a reference plane
        /// </summary>
        public PlaneHandler PlaneHandler { get; }

        /// <summary>
        /// Display object for the plane
        /// </summary>
        public IOpenGlObject PlaneObject { get; private set; }

        /// <summary>
        /// Target position, based on plane transform and target offsets from settings
        /// </summary>
        public Point3D Target { get; private set; }

        /// <summary>
        /// Updates the plane tool
        /// </summary>
        /// <returns><c>true</c>, if the measurement should continue, <c>false</c> if it should be aborted</returns>
        public async Task<bool> UpdateAsync(PickingResultViewModel pickingResult,
            MeasurementViewModel measurement)
        {
            // Returning true keeps the measurement going, while PlaneObject and Target stay as
            // they were after the previous update.
            if (PlaneHandler.Settings.HasErrors)
            {
                // Ignore plane tool results if settings have errors
                return true;
            }

            var result = await PlaneHandler.UpdateAsync(pickingResult, measurement);

            // Refresh OpenGL display object
            PlaneObject = PlaneHandler.GetGlObject();

            // The target sits behind the plane by the lateral offset along its normal and below it
            // by the height offset; for example, point (0,0,0), normal (1,0,0), lateral 0.05 and
            // height 0.2 give (-0.05, 0, -0.2). When no plane is found, Target keeps its earlier
            // value.
            if (PlaneHandler.Plane != null)
            {
                // Refresh target offset
                Target = PlaneHandler.Plane.Point
                         - PlaneHandler.Settings.TargetLateralFieldValue * PlaneHandler.Plane.NormalVector
                         - PlaneHandler.Settings.TargetHeightFieldValue * Vector3D.ZAxis;
                OnPropertyChanged(nameof(Target));
            }

            return result;
        }

        public void Draw(SharpGL.OpenGL gl, Point3D cameraOffset)
        {
            // PlaneObject is null before the first update, and drawing is skipped while it is
            // null.
            PlaneObject?.Draw(gl, cameraOffset);
        }
    }
}
