/*
 * Shows the panorama image nearest the current track position and keeps its viewing direction in
 * step with the 3D point cloud camera, in both directions. A track change fetches the primary
 * track. A position change sets the station and picks, from every panorama collection, the image
 * closest by local station within a tolerance, then stores that image's camera position and
 * orientation matrix. Point cloud camera changes are rotated into the image frame with the
 * transposed matrix to give viewer angles, and viewer changes are rotated back with the matrix and
 * sent to the point cloud. UnpairCamera stops both directions. OnToolActivatedAsync calls the
 * handlers in an order that loads the track before an image is chosen and sets the matrix before
 * angles are computed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.EventArguments;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PanoramaViewTool
{
    public class PanoramaViewTool : AvalonToolBase, IAnalysisAvalonTool
    {
        private const string AvalonContentId = "PanoramaViewTool";
        private readonly PointCloud3DViewModel _pointCloud3DViewModel;
        private Station _currentStation;
        /// <summary>
        /// Largest allowed distance in local station between the track position and an image; an
        /// image farther away is not shown.
        /// </summary>
        private const double ShowImageTolerance = 1;
        private string _imageFileName;
        private BSplineTrack _track;
        private (double, double) _orientation;
        private bool _isImagedLoaded;
        private bool _isEnabled;
        private bool _unpairCamera;

        public IAnalysis3D ActiveAnalysis { get; set; }

        public PanoramaViewTool(PointCloud3DViewModel pointCloud3DViewModel) : base(AvalonContentId)
        {
            _pointCloud3DViewModel = pointCloud3DViewModel;
        }

        public Station CurrentStation
        {
            get => _currentStation;
            set
            {
                if (value.Equals(_currentStation))
                {
                    return;
                }
                _currentStation = value;
                OnPropertyChanged();
            }
        }

        public string ImageFileName
        {
            get => _imageFileName;
            set
            {
                if (value.Equals(_imageFileName ))
                {
                    return;
                }

                _imageFileName = value;
                OnPropertyChanged();
            }
        }

        public Point3D CameraPosition { get; private set; }
        public Matrix3D CameraOrientation { get; private set; }
        public (double, double) Orientation
        {
            get => _orientation;
            set
            {
                _orientation = value;
                OnPropertyChanged();
            }
        }

        public bool IsImagedLoaded
        {
            get => _isImagedLoaded;
            set
            {
                if (value == _isImagedLoaded)
                {
                    return;
                }
                _isImagedLoaded = value;
                OnPropertyChanged();
            }
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                _isEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool UnpairCamera
        {
            get => _unpairCamera;
            set
            {
                _unpairCamera = value;
                OnPropertyChanged();
            }
        }


        public async ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo? trackInfo, CameraChangedEventArgs cameraOrientation)
        {
            // Order matters: image selection returns early without a track, and the camera handler
            // reads the orientation set during image selection.
            await OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);
            await OnPrimaryTrackPositionChangedAsync(null, trackInfo);
            await OnPointCloudCameraChanged(null, cameraOrientation);
        }

        public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack? primaryTrack)
        {
            if (primaryTrack != null)
            {
                // The track is requested with a five-second timeout.
                _track = await primaryTrack.GetTrackAsync(TimeSpan.FromSeconds(5));
            }
            else
            {
                _track = null;
            }
        }

        public ValueTask OnPrimaryTrackPositionChangedAsync(object? sender, ITrackInfo? trackInfo)
        {
            if (trackInfo == null)
            {
                return ValueTask.CompletedTask;
            }

            CurrentStation = trackInfo.GlobalStation;

            SetPanoramaImage(trackInfo);

            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// Works in two stages: the closest image within each panorama collection, then the closest
        /// among those winners.
        /// </summary>
        private void SetPanoramaImage(ITrackInfo currentTrackInfo)
        {

            if (ActiveAnalysis == null || _track == null || currentTrackInfo == null)
            {
                return;
            }


            var panoramas = new List<Brimeto.Rw.OrthoPhoto.ImageMetadata>();
            foreach (var panos in ActiveAnalysis.ImageCollections.Where(static i => i.IsPanoramaCollection))
            {
                if (FindClosest(panos.Images, _track, currentTrackInfo, out var pano))
                {
                    panoramas.Add(pano);
                }
            }

            if (panoramas.Count == 0 || !FindClosest(panoramas, _track, currentTrackInfo, out var closest))
            {
                // When nothing qualifies, only the loaded flag is cleared, and the previous file
                // name and camera data are kept.
                IsImagedLoaded = false;
                return;
            }

            IsImagedLoaded = true;

            // When the same image is still the closest, the file name, camera position and
            // orientation are left alone.
            if (ImageFileName == closest.ImageFile)
            {
                return;
            }

            ImageFileName = closest.ImageFile;
            CameraPosition = closest.CameraPosition;
            CameraOrientation = BuildCameraOrientation(closest);

            // The matrix is built from right, front and up, where right is the cross product of
            // front and up.
            Matrix3D BuildCameraOrientation(Brimeto.Rw.OrthoPhoto.ImageMetadata img)
            {
                var front = img.CameraDirectionForward;
                var up = img.CameraDirectionUp;
                var right = Vector3D.CrossProduct(front, up);
                return new Matrix3D(right, front, up);
            }
        }
        

        public ValueTask OnPointCloudCameraChanged(object? sender, CameraChangedEventArgs cameraOrientation)
        {
            if (UnpairCamera)
            {
                return ValueTask.CompletedTask;
            }
            // Transposing the matrix reverses its rotation when its axes are orthonormal, which
            // turns the world looking direction into the image's camera frame.
            var direction = CameraOrientation.Transpose() * cameraOrientation.LookingDirection;
            Orientation = LookingDirectionAngles.VectorToAngles(direction);
            return ValueTask.CompletedTask;
        }

        internal void OnPanoramaViewerCameraChanged(LookingDirectionEventArgs args)
        {
            if (UnpairCamera)
            {
                return;
            }

            Vector3D direction = CameraOrientation * args.LookingDirection;

            // When the point cloud camera follows the track, only the direction is passed on;
            // otherwise the view is also placed at the image's camera position.
            if (_pointCloud3DViewModel.CameraFollowsTrack)
            {
                _pointCloud3DViewModel.SetLookingDirection(direction);
            }
            else
            {
                _pointCloud3DViewModel.SetLookingDirection(CameraPosition, direction);
            }
        }

        /// <summary>
        /// Returns a single image only when it lies within the tolerance. Otherwise it picks the image with
        /// the smallest difference in local station. With images at 10.0 and 12.5 and the track at
        /// 11.8, the differences are 1.8 and 0.7, so the second image wins because 0.7 ≤ 1. An
        /// empty list leaves the distance at MaxValue and returns false.
        /// </summary>
        internal static bool FindClosest(IList<Brimeto.Rw.OrthoPhoto.ImageMetadata> images, BSplineTrack track, ITrackInfo trackInfo, out Brimeto.Rw.OrthoPhoto.ImageMetadata? closest)
        {
            closest = null;
            if (track == null || trackInfo == null)
            {
                return false;
            }

            if (images.Count == 1)
            {
                closest = images[0];
                return Math.Abs(closest.EstimateLocalStation(track).Item1 - trackInfo.LocalStation) <= ShowImageTolerance;
            }

            var distance = double.MaxValue;
            foreach (var image in images)
            {
                // The first element of the estimate is used as the image's local station on the
                // track.
                var localStation = image.EstimateLocalStation(track).Item1;

                var dx = Math.Abs(localStation - trackInfo.LocalStation);
                // Ties keep the earlier image.
                if (dx >= distance)
                {
                    continue;
                }
                distance = dx;
                closest = image;
            }

            return distance <= ShowImageTolerance && closest != null;
        }
    }
}
