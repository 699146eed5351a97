/*
 * Bundles one cross-section's name, track, layers and drawn objects, and derives from its track
 * info the rotation and translation that place it in 3D. Every argument except the collision layer
 * name is checked for null.
 */
namespace ValraVan.Core.Dxf
{
    using ZalvaVia;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Brimeto.Rw.Core.Track;
    using Brimeto.Rw.Core.VectorMath;

    public sealed class DxfExport3DSection
    {
        private readonly string _layerCollisionName;

        public DxfExport3DSection(string name, BSplineTrack mainTrack, ITrackInfo trackInfo, SiLayerList layerList, SiGeoObjectList objectList, string layerCollisionName)
        {
            _layerCollisionName = layerCollisionName;
            Name = name ?? throw new ArgumentNullException(nameof(name));
            MainTrack = mainTrack ?? throw new ArgumentNullException(nameof(mainTrack));
            TrackInfo = trackInfo ?? throw new ArgumentNullException(nameof(trackInfo));
            LayerList = layerList ?? throw new ArgumentNullException(nameof(layerList));
            ObjectList = objectList ?? throw new ArgumentNullException(nameof(objectList));
        }

        public string Name { get; }

        public BSplineTrack MainTrack { get; }

        public ITrackInfo TrackInfo { get; }

        public SiLayerList LayerList { get; }

        public SiGeoObjectList ObjectList { get; }

        /// <summary>
        /// Keeps objects on the collision layer (ordinal match) that are polylines; the filter
        /// reruns on every enumeration.
        /// </summary>
        public IEnumerable<SiGeoPolyline> EnumerateCollisions()
        {
            return this.ObjectList.Where(w => w.Layer == _layerCollisionName).OfType<SiGeoPolyline>();
        }

        /// <summary>
        /// Matrix columns are right, forward and up, so a section point sent in as (1.5, 0, 2)
        /// lands 1.5 along right and 2 along up, with nothing along forward.
        /// </summary>
        public Matrix3D GetRotation()
        {
            var right = TrackInfo.DirectionRight;
            var forward = TrackInfo.DirectionForward;
            var upwards = TrackInfo.DirectionUpwards;
            return new Matrix3D(
                right.X, forward.X, upwards.X,
                right.Y, forward.Y, upwards.Y,
                right.Z, forward.Z, upwards.Z);
        }

        /// <summary>
        /// Built from the offset and the track centre; used as the block insertion point or as the
        /// outline translation.
        /// </summary>
        public Vector3D GetTranslation(Point3D offset)
        {
            return new Vector3D(offset, TrackInfo.TrackCenter);
        }
    }
}
