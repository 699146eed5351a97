/*
 * Wraps one total-station measurement taken on a track trolley together with the trolley state
 * recorded with it: inclination, gauge, which prism adapter held the prism, which rail is the
 * fixed side and which side is the height reference. GetPrismPosition turns the adapter into an
 * offset from the trolley settings and lifts it by the target height. ToPrismDataPoint turns the
 * measured prism center directly into a TrackDataPoint.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Track.Factory;

namespace Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles.Intern
{
    [DebuggerDisplay("{TotalStationMeasurement.PtNo} {TotalStationMeasurement.Code}")]
    internal class GedoRecLinePoint
    {
        public GedoRecLinePoint(TotalStationPoint totalStationMeasurement, double inclination, double gauge, PrismAdapter prismAdapter, Side fixedSide, Side heightRef, GedoRecJobTrolleySettings trolleySettings)
        {
            
            TotalStationMeasurement = totalStationMeasurement;
            Inclination = inclination;
            Gauge = gauge;
            PrismAdapter = prismAdapter;
            FixedSide = fixedSide;
            HeightRef = heightRef;
            TrolleySettings = trolleySettings;
        }

        public string PtNo => TotalStationMeasurement.PtNo;

        public string Code => TotalStationMeasurement.Code;

        public TotalStationPoint TotalStationMeasurement { get; }

        public double Inclination { get; }

        public double Gauge { get; }

        public PrismAdapter PrismAdapter { get; }

        public Side FixedSide { get; }

        public Side HeightRef { get; }

        public GedoRecJobTrolleySettings TrolleySettings { get; }

        /// <summary>
        /// Example: an adapter offset of (0.7, 0.1) and a target height of 0.2 give (0.7, 0.3);
        /// only Y receives the height.
        /// </summary>
        public Vector2D GetPrismPosition()
        {
            var origin2D = GetPrismAdapter();
            var height = TotalStationMeasurement.TargetHeight;
            return new Vector2D(origin2D.X, origin2D.Y + height);
        }

        /// <summary>
        /// The adapter is named left, center or right on the trolley, but the settings store
        /// fixed-side and movable-side offsets, so the mapping flips with FixedSide. With the left
        /// rail fixed, the Left adapter is the fixed-side one. Any other side except None takes the
        /// second switch, where Left becomes the movable side. Center never changes.
        /// </summary>
        private Vector2D GetPrismAdapter()
        {
            if (TrolleySettings == null)
                throw new InvalidOperationException("no settings found");
            if (FixedSide == Side.None)
                throw new InvalidOperationException("fixed side is unknown");
            if (FixedSide == Side.Left)
            {
                switch (PrismAdapter)
                {
                    case PrismAdapter.Left:
                        return TrolleySettings.AdapterFixedSide;
                    case PrismAdapter.Center:
                        return TrolleySettings.AdapterCenter;
                    case PrismAdapter.Right:
                        return TrolleySettings.AdapterMovableSide;
                    default:
                        throw new InvalidOperationException(PrismAdapter.ToString());
                }
            }
            switch (PrismAdapter)
            {
                case PrismAdapter.Left:
                    return TrolleySettings.AdapterMovableSide;
                case PrismAdapter.Center:
                    return TrolleySettings.AdapterCenter;
                case PrismAdapter.Right:
                    return TrolleySettings.AdapterFixedSide;
                default:
                    throw new InvalidOperationException(PrismAdapter.ToString());
            }
        }

        /// <summary>
        /// Uses the measured prism center coordinates as they are, without the adapter offset from
        /// GetPrismPosition, and passes HeightRef together with its opposite side.
        /// </summary>
        public TrackDataPoint ToPrismDataPoint()
        {
            var prsimCenter = TotalStationMeasurement.PrismCenter;
            return new TrackDataPoint(prsimCenter.X, prsimCenter.Y, prsimCenter.Z, Inclination, Gauge, HeightRef, HeightRef.Opposite());
        }

        public override string ToString()
        {
            return TotalStationMeasurement.ToString();
        }
    }
}
