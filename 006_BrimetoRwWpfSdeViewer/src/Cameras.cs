/*
 * Defines two immutable event-argument types that carry a camera pose: the eye position, the
 * target point and a looking direction, each set once in the constructor and exposed read-only.
 * The chainage variant carries the same three values plus an ITrackInfo.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Wpf.SdeViewer.Camera;

namespace Brimeto.Rw.Wpf.SdeViewer
{
    public class CameraChainageChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The looking direction is stored exactly as passed. The constructor neither derives it
        /// from eye and target nor checks that it agrees with them.
        /// </summary>
        public CameraChainageChangedEventArgs(Brimeto.Rw.Core.Track.ITrackInfo trackInfo, Point3D cameraEye, Point3D target, Vector3D lookingDirection)
        {
            TrackInfo = trackInfo;
            CameraEye = cameraEye;
            Target = target;
            LookingDirection = lookingDirection;
        }

        public Brimeto.Rw.Core.Track.ITrackInfo TrackInfo       { get; }
        public Point3D               CameraEye       { get; }
        public Point3D               Target          { get; }
        public Vector3D              LookingDirection{ get; }
    }

    public class CameraChangedEventArgs : EventArgs
    {
        public CameraChangedEventArgs(Point3D cameraEye, Point3D target, Vector3D lookingDirection)
        {
            CameraEye = cameraEye;
            Target = target;
            LookingDirection = lookingDirection;
        }

        public Point3D  CameraEye       { get; }
        public Point3D  Target          { get; }
        public Vector3D LookingDirection{ get; }
    }
}
