/*
 * Bundles three functions that map track information to the left rail, midpoint and right rail
 * positions. From these it derives single-coordinate functions for X, Y and Z. Each derived getter
 * builds a new delegate that calls the full point function and takes one component. Reading X and
 * Y for the same track information therefore evaluates the point function twice.
 */
using System;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.Track
{
    public sealed class TrackCoordinateProvider
    {
        /// <summary>
        /// All three functions are required; a null one throws ArgumentNullException before the
        /// object exists.
        /// </summary>
        public TrackCoordinateProvider(Func<ITrackInfo, Point3D> leftRailFunc, Func<ITrackInfo, Point3D> midPointFunc, Func<ITrackInfo, Point3D> rightRailFunc)
        {
            LeftRailFunc = leftRailFunc ?? throw new ArgumentNullException(nameof(leftRailFunc));
            MidPointFunc = midPointFunc ?? throw new ArgumentNullException(nameof(midPointFunc));
            RightRailFunc = rightRailFunc ?? throw new ArgumentNullException(nameof(rightRailFunc));
        }

        public Func<ITrackInfo, Point3D> LeftRailFunc { get; }
        public Func<ITrackInfo, Point3D> MidPointFunc { get; }
        public Func<ITrackInfo, Point3D> RightRailFunc { get; }

        public Func<ITrackInfo, double> LeftPointXFunc
        {
            get
            {
                // Returns a new closure on every get; it calls LeftRailFunc at invocation time and
                // keeps no cached point.
                return t => LeftRailFunc(t).X;
            }
        }

        public Func<ITrackInfo, double> LeftPointYFunc
        {
            get
            {
                return t => LeftRailFunc(t).Y;
            }
        }

        public Func<ITrackInfo, double> LeftPointZFunc
        {
            get
            {
                return t => LeftRailFunc(t).Z;
            }
        }

        public Func<ITrackInfo, double> MidPointXFunc
        {
            get
            {
                return t => MidPointFunc(t).X;
            }
        }

        public Func<ITrackInfo, double> MidPointYFunc
        {
            get
            {
                return t => MidPointFunc(t).Y;
            }
        }

        public Func<ITrackInfo, double> MidPointZFunc
        {
            get
            {
                return t => MidPointFunc(t).Z;
            }
        }

        public Func<ITrackInfo, double> RightPointXFunc
        {
            get
            {
                return t => RightRailFunc(t).X;
            }
        }

        public Func<ITrackInfo, double> RightPointYFunc
        {
            get
            {
                return t => RightRailFunc(t).Y;
            }
        }

        public Func<ITrackInfo, double> RightPointZFunc
        {
            get
            {
                return t => RightRailFunc(t).Z;
            }
        }
    }
}
