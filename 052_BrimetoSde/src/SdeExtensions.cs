/*
 * Extension helpers that map a model's internal object to a Cloud or InspectionId by its SdeType,
 * enumerate the points of a whole cloud or of a box filter, test points against an axis-aligned
 * rectangle and turn that rectangle into an oriented box, and look for SdeException in exception
 * chains. The conversions all read model.InternalObject and switch on its Type, so an SdeType with
 * no case falls to default and throws NotSupportedException. The enumerators are lazy iterators:
 * no native iteration starts until the caller begins enumerating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using static System.Runtime.CompilerServices.MethodImplOptions;
using static Brimeto.Sde.SdeType;

namespace Brimeto.Sde
{
    public static class SdeExtensions
    {
        /// <summary>
        /// Get a stable id from a SdeObject.
        /// </summary>
        public static Guid HandleId(this SdeObject sdeObject)
        {
            // A null object maps to Guid.Empty instead of throwing, so callers can compare ids
            // without a null check.
            if (sdeObject == null)
                return Guid.Empty;

            // The Guid is built from Handle._, so equal handle values give equal ids.
            return new Guid(sdeObject.Handle._);
        }

        public static Cloud ToCloud(this Model model)
        {
            ArgumentNullException.ThrowIfNull(model);

            SdeObject sdeObject = model.InternalObject ?? throw new InvalidOperationException("model has no internal object");

            switch (sdeObject.Type)
            {
                // Both raw point-cloud kinds are wrapped in a new Cloud, so each call returns a
                // fresh wrapper, while a Cloud-typed object is returned as the same instance.
                case SpatialIndexEmbedded:
                case AnyPointCloud:
                    return new Cloud((DbObject)sdeObject);
                case SdeType.Cloud:
                    return (Cloud)sdeObject;
                case SpatialClusterEmbedded:
                    throw new InvalidOperationException("Cannot convert " + sdeObject.Type + " to Cloud");
                case InspectionProject:
                    throw new InvalidOperationException("Cannot convert " + sdeObject.Type + " to Cloud");
                default:
                    throw new NotSupportedException("Unknown type " + sdeObject.Type);
            }
        }

        public static bool IsCreatedFromInspection(this Model model)
        {
            // Unlike the other conversions, a null model throws InvalidOperationException here,
            // not ArgumentNullException.
            SdeObject sdeObject = model?.InternalObject ?? throw new InvalidOperationException("model is null or has no internal object");

            switch (sdeObject.Type)
            {
                // SpatialClusterEmbedded gets neither true nor false; it throws.
                case SpatialClusterEmbedded: throw new NotSupportedException();
                case InspectionProject: return true;
                default: return false;
            }
        }

        public static InspectionId ToInspectionId(this Model model)
        {
            ArgumentNullException.ThrowIfNull(model);

            SdeObject sdeObject = model.InternalObject ?? throw new InvalidOperationException("model has no internal object");

            switch (sdeObject.Type)
            {
                case InspectionProject:
                    return (InspectionId)sdeObject;
                case SdeType.Cloud:
                    throw new InvalidOperationException("Cannot convert " + sdeObject.Type + " to InspectionId");
                case SpatialClusterEmbedded:
                    throw new NotSupportedException();
                case SpatialIndexEmbedded:
                    throw new InvalidOperationException("Cannot convert " + sdeObject.Type + " to InspectionId");
                case AnyPointCloud:
                    throw new InvalidOperationException("Cannot convert " + sdeObject.Type + " to InspectionId");
                default:
                    throw new NotSupportedException("Unknown type " + sdeObject.Type);
            }
        }

        public static IEnumerable<CustomFilterPoint> EnumeratePointsSlow(this Cloud cloud)
        {
            // Because this is an iterator, the null check runs on the first MoveNext, not when the
            // method is called.
            ArgumentNullException.ThrowIfNull(cloud);

            SdeCloudIterator iterator = new SdeCloudIterator(cloud, SdePointSource.FusionCloud);

            foreach (CustomFilterPoint cfp in iterator)
            {
                yield return cfp;
            }
        }

        public static bool Contains(this Ext.Rect3D rect, double x, double y, double z)
        {
            // Bounds are inclusive on both faces: with X = 0 and SizeX = 2, x = 2 passes and x =
            // 2.1 fails.
            if (x < rect.X || rect.X + rect.SizeX < x)
                return false;

            if (y < rect.Y || rect.Y + rect.SizeY < y)
                return false;

            if (z < rect.Z || rect.Z + rect.SizeZ < z)
                return false;

            return true;
        }

        public static OrientedBoundingBox3D GetBoundingBox(this SdeObject obj)
        {
            if (obj == null)
                throw new NullReferenceException();

            Ext.Rect3D bounds = obj.BoundingBox;

            // The rectangle becomes a box whose axes are the unit axes scaled by the sizes, e.g.
            // sizes 1, 2, 3 give axes (1,0,0), (0,2,0), (0,0,3).
            return new OrientedBoundingBox3D(
                origin: new Point3D(bounds.X, bounds.Y, bounds.Z),
                axis1: bounds.SizeX * Vector3D.XAxis,
                axis2: bounds.SizeY * Vector3D.YAxis,
                axis3: bounds.SizeZ * Vector3D.ZAxis
            );
        }

        public static bool IsSdeException(this Exception e)
        {
            // Walks the InnerException chain; an AggregateException also counts when any of its
            // direct inner exceptions is an SdeException.
            while (e != null)
            {
                if (e is SdeException se)
                    return true;

                if (e is AggregateException AggregateE && AggregateE.InnerExceptions.OfType<SdeException>().Any())
                    return true;

                e = e.InnerException;
            }

            return false;
        }

        [MethodImpl(AggressiveInlining)]
        public static IEnumerable<Point3D[]> EnumeratePoints3D(this FilterByBox box, Cloud cloud)
        {
            ArgumentNullException.ThrowIfNull(cloud);

            // The using ties the iterator's lifetime to the enumeration: it is disposed when the
            // loop ends or the caller stops enumerating early.
            using var sde = new FilterByBoxIterator<Point3D>(box, cloud, cfp => new Point3D(cfp.X, cfp.Y, cfp.Z));

            // Each element is one chunk of points inside the box, mapped from CustomFilterPoint to
            // Point3D by the lambda above.
            foreach (var chunk in sde.EnumerateChunks())
            {
                yield return chunk;
            }
        }
    }
}
