/*
 * Extension methods that translate between the track geometry model and the ASTCalc/SurvComCE
 * surveying library. Small switch-based converters map vertical curve types, sides, main-point
 * classes and types, and design track types, and copy points between the two point types. Three
 * transformation methods, Align2Cart, Cart2Align and Prism2Align, each query a track info or
 * projection result and fill a TrafoResultFull, using the point and side converters for every
 * output field. The class keeps no state, so calls can be made in any order.
 */
using ASTCalc;
using System;
using System.Text;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.VectorMath;
using Point3D = Brimeto.Rw.Core.VectorMath.Point3D;
using Vector3D = Brimeto.Rw.Core.VectorMath.Vector3D;
using SurvComCE.CCommon;
using static SurvComCE.Berechnung.CTrasse;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Factory;
using Direction = ASTCalc.Direction;

namespace Brimeto.Rw.JalneLin.Alignments
{
    /// <summary>
    /// Every converter is a static extension method, so callers write value.Convert() and overload
    /// resolution on the source type picks the mapping.
    /// </summary>
    static class BSplineTrackAlignmentConversions
    {
        /// <summary>
        /// Only CIRCLE and PARABOLA have a counterpart in the library, so any other value of the
        /// core enum falls out of the switch and throws.
        /// </summary>
        internal static VerticalCurveType Convert(this Brimeto.Rw.Core.Track.Metadata.IntervalData.VerticalCurveType vct)
        {
            switch (vct)
            {
                case Brimeto.Rw.Core.Track.Metadata.IntervalData.VerticalCurveType.CIRCLE: return VerticalCurveType.CIRCLE;
                case Brimeto.Rw.Core.Track.Metadata.IntervalData.VerticalCurveType.PARABOLA: return VerticalCurveType.PARABOLA;
            }
            throw new ArgumentOutOfRangeException("vct");
        }

        /// <summary>
        /// Inverse of the method above, with the same rule that anything but CIRCLE or PARABOLA
        /// throws.
        /// </summary>
        internal static Brimeto.Rw.Core.Track.Metadata.IntervalData.VerticalCurveType Convert(this VerticalCurveType vct)
        {
            switch (vct)
            {
                case VerticalCurveType.CIRCLE: return Brimeto.Rw.Core.Track.Metadata.IntervalData.VerticalCurveType.CIRCLE;
                case VerticalCurveType.PARABOLA: return Brimeto.Rw.Core.Track.Metadata.IntervalData.VerticalCurveType.PARABOLA;
            }
            throw new ArgumentOutOfRangeException("vct");
        }

        /// <summary>
        /// Unlike the curve-type converters this never throws: Side.Unknown, or any other value,
        /// becomes Direction.NULL, which the reverse method turns back into Side.Unknown.
        /// </summary>
        internal static Direction Convert(this Side side)
        {
            switch (side)
            {
                case Brimeto.Rw.Core.Side.Left: return Direction.LEFT;
                case Brimeto.Rw.Core.Side.Right: return Direction.RIGHT;
            }
            return Direction.NULL;
        }

        /// <summary>
        /// Any direction other than LEFT or RIGHT, including NULL, yields Side.Unknown, so a side
        /// survives the round trip through Direction unchanged.
        /// </summary>
        internal static Brimeto.Rw.Core.Side Convert(this Direction direction)
        {
            switch (direction)
            {
                case Direction.LEFT: return Brimeto.Rw.Core.Side.Left;
                case Direction.RIGHT: return Brimeto.Rw.Core.Side.Right;
            }
            return Brimeto.Rw.Core.Side.Unknown;
        }

        /// <summary>
        /// The point gets an empty name and X, Y, Z are passed in the constructor order that the
        /// reverse converter reads back as East, North, Elevation.
        /// </summary>
        internal static ASTCalc.AIPoint Convert(this Point3D p)
        {
            return new ASTCalc.AIPoint(string.Empty, p.X, p.Y, p.Z);
        }

        /// <summary>
        /// TH is set after construction. Cart2Align uses the name-and-th overload below with 0, and
        /// Prism2Align passes the target height offset.
        /// </summary>
        internal static ASTCalc.AIPoint Convert(this Point3D p, double th)
        {
            return new ASTCalc.AIPoint(string.Empty, p.X, p.Y, p.Z) { TH = th };
        }

        internal static ASTCalc.AIPoint Convert(this Point3D p, string name)
        {
            return new ASTCalc.AIPoint(name, p.X, p.Y, p.Z);
        }

        internal static ASTCalc.AIPoint Convert(this Point3D p, string name, double th)
        {
            return new ASTCalc.AIPoint(name, p.X, p.Y, p.Z, th);
        }

        /// <summary>
        /// Reads East, North, Elevation into X, Y, Z. Name and TH are dropped, so a named point
        /// loses its name on the way back.
        /// </summary>
        internal static Point3D Convert(this ASTCalc.AIPoint p)
        {
            return new Point3D(p.East, p.North, p.Elevation);
        }

        /// <summary>
        /// Only the vertical, left and right alignment types have a main-point class; any other
        /// value throws.
        /// </summary>
        internal static Brimeto.Rw.Core.Track.Metadata.ChainageData.TrackMainPointClass Convert(this ASTCalc.CGedoCalc.ALIGNMENT_TYPE alignmentType)
        {
            switch (alignmentType)
            {
                case ASTCalc.CGedoCalc.ALIGNMENT_TYPE.ALING_TYPE_VERTICAL: return TrackMainPointClass.Vertical;
                case ASTCalc.CGedoCalc.ALIGNMENT_TYPE.ALING_TYPE_LEFT: return TrackMainPointClass.Left;
                case ASTCalc.CGedoCalc.ALIGNMENT_TYPE.ALING_TYPE_RIGHT: return TrackMainPointClass.Right;
            }
            throw new ArgumentOutOfRangeException("alignmentType");
        }

        /// <summary>
        /// Not an extension method and never throws: every TrackType value not listed, as well as
        /// Unknown itself, maps to DesignTrackType.Unknown.
        /// </summary>
        public static Brimeto.Rw.Core.Track.Factory.DesignTrackType Convert(TrackType alignmentTrackType)
        {
            switch (alignmentTrackType)
            {
                case TrackType.DBNorm: return Brimeto.Rw.Core.Track.Factory.DesignTrackType.DbNorm1997;
                case TrackType.Singapore: return Brimeto.Rw.Core.Track.Factory.DesignTrackType.Singapore;
                case TrackType.Switzerland: return Brimeto.Rw.Core.Track.Factory.DesignTrackType.Switzerland;
                case TrackType.Manually: return Brimeto.Rw.Core.Track.Factory.DesignTrackType.Manually;
                case TrackType.DB2020: return Brimeto.Rw.Core.Track.Factory.DesignTrackType.DB2020;
                case TrackType.Unknown: return Brimeto.Rw.Core.Track.Factory.DesignTrackType.Unknown;
                default: return Brimeto.Rw.Core.Track.Factory.DesignTrackType.Unknown;
            }
        }

        /// <summary>
        /// The caller supplies the internal chainage, because the main point itself only carries
        /// its local chainage. Both are stored, and the point type is translated by the converter
        /// below.
        /// </summary>
        internal static ELEMENT_HPTPKT Convert(this TrackMainPoint mp, double internalChainage)
        {
            ELEMENT_HPTPKT result = new ELEMENT_HPTPKT();
            result.station = internalChainage;
            result.stationgeom = mp.LocalChainage;
            result.typ = mp.Type.Convert();
            return result;
        }

        /// <summary>
        /// Almost every member maps to the member of the same name; RAMPESTART, RAMPEEND and
        /// ANFUBERGSTART are the ones whose library names differ.
        /// </summary>
        internal static HAUPTPKTBEZ Convert(this TrackMainPointType t)
        {
            switch (t)
            {
                case TrackMainPointType.RADDEC: return HAUPTPKTBEZ.RADDEC;
                case TrackMainPointType.RADDEC_VP: return HAUPTPKTBEZ.RADDEC_VP;
                case TrackMainPointType.RADINC: return HAUPTPKTBEZ.RADINC;
                case TrackMainPointType.RADINC_VP: return HAUPTPKTBEZ.RADINC_VP;
                case TrackMainPointType.TRANDECOUT: return HAUPTPKTBEZ.TRANDECOUT;
                case TrackMainPointType.TRANDECOUT_VP: return HAUPTPKTBEZ.TRANDECOUT_VP;
                case TrackMainPointType.TRANINCIN: return HAUPTPKTBEZ.TRANINCIN;
                case TrackMainPointType.TRANINCIN_VP: return HAUPTPKTBEZ.TRANINCIN_VP;
                case TrackMainPointType.ANFKURVE: return HAUPTPKTBEZ.ANFKURVE;
                case TrackMainPointType.ANFHOZKURVE: return HAUPTPKTBEZ.ANFHOZKURVE;
                case TrackMainPointType.ANFOBERGANG: return HAUPTPKTBEZ.ANFOBERGANG;
                case TrackMainPointType.ENDERADIUS: return HAUPTPKTBEZ.ENDERADIUS;
                case TrackMainPointType.ENDEKURVE: return HAUPTPKTBEZ.ENDEKURVE;
                case TrackMainPointType.ENDEHOZKURVE: return HAUPTPKTBEZ.ENDEHOZKURVE;
                case TrackMainPointType.ENDEUBERGANG: return HAUPTPKTBEZ.ENDEUBERGANG;
                case TrackMainPointType.ENDEKRP: return HAUPTPKTBEZ.ENDEKRP;
                case TrackMainPointType.KRP: return HAUPTPKTBEZ.KRP;
                case TrackMainPointType.BESCHLEUNIGUNG: return HAUPTPKTBEZ.BESCHLEUNIGUNG;
                case TrackMainPointType.BESCHLEUNIGUNG_VP: return HAUPTPKTBEZ.BESCHLEUNIGUNG_VP;
                case TrackMainPointType.RAMPESTART: return HAUPTPKTBEZ.RAMPE_START;
                case TrackMainPointType.RAMPEEND: return HAUPTPKTBEZ.RAMPE_END;
                case TrackMainPointType.GLEISABRUCK: return HAUPTPKTBEZ.GLEISABRUCK;
                case TrackMainPointType.GLEISABRUCK_VP: return HAUPTPKTBEZ.GLEISABRUCK_VP;
                case TrackMainPointType.GLEISAUFBRUCK: return HAUPTPKTBEZ.GLEISAUFBRUCK;
                case TrackMainPointType.GLEISAUFBRUCK_VP: return HAUPTPKTBEZ.GLEISAUFBRUCK_VP;
                case TrackMainPointType.GLEISFESTLEGUNG: return HAUPTPKTBEZ.GLEISFESTLEGUNG;
                case TrackMainPointType.GLEISFESTLEGUNG_VP: return HAUPTPKTBEZ.GLEISFESTLEGUNG_VP;
                case TrackMainPointType.BAHNUBERGANG: return HAUPTPKTBEZ.BAHNUBERGANG;
                case TrackMainPointType.BAHNUBERGANG_VP: return HAUPTPKTBEZ.BAHNUBERGANG_VP;
                case TrackMainPointType.TRAVERSE: return HAUPTPKTBEZ.TRAVERSE;
                case TrackMainPointType.TRAVERSE_VP: return HAUPTPKTBEZ.TRAVERSE_VP;
                case TrackMainPointType.GLEISKNICK: return HAUPTPKTBEZ.GLEISKNICK;
                case TrackMainPointType.GLEISKNICK_VP: return HAUPTPKTBEZ.GLEISKNICK_VP;
                case TrackMainPointType.GLEISPUNKT: return HAUPTPKTBEZ.GLEISPUNKT;
                case TrackMainPointType.GLEISPUNKT_VP: return HAUPTPKTBEZ.GLEISPUNKT_VP;
                case TrackMainPointType.GLEISPUNKTNICHT: return HAUPTPKTBEZ.GLEISPUNKTNICHT;
                case TrackMainPointType.GLEISPUNKTNICHT_VP: return HAUPTPKTBEZ.GLEISPUNKTNICHT_VP;
                case TrackMainPointType.WEICHE: return HAUPTPKTBEZ.WEICHE;
                case TrackMainPointType.WEICHE_VP: return HAUPTPKTBEZ.WEICHE_VP;
                case TrackMainPointType.ANFUBERGSTART: return HAUPTPKTBEZ.ANFUBERGANGSTART;
                case TrackMainPointType.ENDEUBERGSTART: return HAUPTPKTBEZ.ENDEUBERGANGSTART;
                case TrackMainPointType.VZKDECKGLEISAXENP: return HAUPTPKTBEZ.VZKDECKGLEISAXENP;
                case TrackMainPointType.VZKDECKLEGIT: return HAUPTPKTBEZ.VZKDECKLEGIT;
                case TrackMainPointType.VZKDECKSCHWERPUNKT: return HAUPTPKTBEZ.VZKDECKSCHWERPUNKT;
                case TrackMainPointType.VZKDECKCANTINNER: return HAUPTPKTBEZ.VZKDECKCANTINNER;
                case TrackMainPointType.VZKDECKCANTOUTER: return HAUPTPKTBEZ.VZKDECKCANTOUTER;
                case TrackMainPointType.VZKDECKCANTLEFT: return HAUPTPKTBEZ.VZKDECKCANTLEFT;
                case TrackMainPointType.VZKDECKCANTRIGHT: return HAUPTPKTBEZ.VZKDECKCANTRIGHT;
                // A type not listed is cast by its underlying integer value, so it becomes
                // whichever HAUPTPKTBEZ member has that number.
                default: return (HAUPTPKTBEZ)t;
            }
        }

        /// <summary>
        /// Builds the result for a point given by station and by lateral and height offsets (dq,
        /// dh) from the virtual axis. Because nothing is measured, the reference and measured
        /// fields get the same values, RefLateral and Lateral both equal dq, and the slope fields
        /// are NaN. internalStation is only copied into StationOnChainage; the geometry comes from
        /// the state ti already holds.
        /// </summary>
        internal static TrafoResult Align2Cart(this ITrackInfo ti, double internalStation, double dq, double dh, bool perp2Grad, bool perp2Cant, Side pRefRail, Side hRefRail, TrackType trackType)
        {
            // Singapore and Switzerland track types pass false as the third argument of
            // GetTrackAxisVirtual; all other types pass true. The resulting centerAlign becomes
            // both RefLinePoint and LinePoint.
            bool alignPoint = trackType == TrackType.Singapore || trackType == TrackType.Switzerland;
            Point3D centerAlign = ti.GetTrackAxisVirtual(pRefRail, hRefRail, !alignPoint);
            Point3D center;
            // With perp2Cant the offsets are applied across the cant, from the axis fetched with
            // false and with useAxis3D set. Otherwise they are applied from centerAlign without
            // it. Only the MeasuredPoint depends on this choice.
            if (perp2Cant)
            {
                Point3D axisAlign = ti.GetTrackAxisVirtual(pRefRail, hRefRail, false);
                center = ti.TransformPoint(axisAlign, dq, dh, perp2Grad, perpendicularToCant: true);
            }
            else
            {
                center = ti.TransformPoint(centerAlign, dq, dh, perp2Grad, perpendicularToCant: false);
            }
            double cant = ti.GetCantVirtual(hRefRail);
            // The rail points lie half the cant base either side of Axis3D with zero height
            // offset. For example, a cant base of 1.5 puts them 0.75 left and right.
            Point3D left = ti.TransformPointFromAxis3D(-ti.CantBase / 2.0, 0, false, true);
            Point3D right = ti.TransformPointFromAxis3D(ti.CantBase / 2.0, 0, false, true);

            // Gauge excludes the gauge extension, while RefGauge is the plain reference gauge.
            double gauge = ti.GaugeExtension.GaugeWithoutExtension;

            return new TrafoResultFull
            {
                RefPointLeft = left.Convert(),
                RefLinePoint = centerAlign.Convert(),
                RefPointRight = right.Convert(),
                RefGauge = ti.ReferenceGauge,
                RefCant = cant,
                PositionRefLine = pRefRail.Convert(),
                HeightRefLine = hRefRail.Convert(),
                StationOnChainage = internalStation,
                Station = ti.LocalStation,
                PointLeft = left.Convert(),
                LinePoint = centerAlign.Convert(),
                PointRight = right.Convert(),
                MeasuredPoint = center.Convert(0),
                Gauge = gauge,
                Cant = cant,
                RefLateral = dq,
                RefSlopeLateral = double.NaN,
                Lateral = dq,
                SlopeLateral = double.NaN,
                DeltaH = dh,
                SlopeCrossDistanceMP = double.NaN,
                CrossDistanceMP = double.NaN,
                SlopeHeightOverCrossRaillineMP = double.NaN,
            };
        }


        /// <summary>
        /// Inverse of Align2Cart for a point already projected onto the track: pr holds the
        /// original point, and its offsets from the axis become Lateral, RefLateral and DeltaH. The
        /// name is attached only to the MeasuredPoint.
        /// </summary>
        internal static TrafoResult Cart2Align(this ITrackProjectionResult pr, double internalStation, string name, bool perp2Grad, bool perp2Cant, Side pRefRail, Side hRefRail, TrackType trackType)
        {
            bool alignPoint = trackType == TrackType.Singapore || trackType == TrackType.Switzerland;
            // Same track-type rule as in Align2Cart. origin, in contrast, is always taken with
            // useAxis3D set.
            Point3D centerAlign = pr.GetTrackAxisVirtual(pRefRail, hRefRail, !alignPoint);
            double cant = pr.GetCantVirtual(hRefRail);
            Point3D origin = pr.GetTrackAxisVirtual(pRefRail, hRefRail, elevationFromGradient: true);

            // With perp2Cant the offset is measured to Axis3D with gradient projection. Otherwise
            // it is measured from origin without it. The height component becomes DeltaH.
            CoordinateOffset offset = perp2Cant ? pr.MeasureOffsetToAxis3D(perp2Grad, perpendicularToCant: true) : pr.MeasureOffset(origin, perp2Grad, perpendicularToCant: false);
            Point3D left = pr.TransformPointFromAxis3D(-pr.CantBase / 2.0, 0, false, true);
            Point3D right = pr.TransformPointFromAxis3D(pr.CantBase / 2.0, 0, false, true);

            double gauge = pr.GaugeExtension.GaugeWithoutExtension;

            return new TrafoResultFull
            {
                RefPointLeft = left.Convert(),
                RefLinePoint = centerAlign.Convert(),
                RefPointRight = right.Convert(),
                RefGauge = pr.ReferenceGauge,
                RefCant = cant,
                PositionRefLine = pRefRail.Convert(),
                HeightRefLine = hRefRail.Convert(),
                StationOnChainage = internalStation,
                Station = pr.LocalStation,
                PointLeft = left.Convert(),
                LinePoint = centerAlign.Convert(),
                PointRight = right.Convert(),
                MeasuredPoint = pr.OriginalPoint.Convert(name, 0),
                Gauge = gauge,
                Cant = cant,
                RefLateral = offset.Lateral,
                RefSlopeLateral = double.NaN,
                Lateral = offset.Lateral,
                SlopeLateral = double.NaN,
                DeltaH = offset.Height,
                SlopeCrossDistanceMP = double.NaN,
                CrossDistanceMP = double.NaN,
                SlopeHeightOverCrossRaillineMP = double.NaN,
            };
        }

        /// <summary>
        /// Rebuilds the trolley geometry from one prism reading. The prism is moved back along the
        /// measured (canted) axes to the trolley centre, the measured rail positions are derived
        /// from it, and they are compared with the design rails of pr. DeltaH is NaN because height
        /// is expressed by the cant and the slope height instead.
        /// </summary>
        internal static TrafoResult Prism2Align(this ITrackProjectionResult pr, string name, double prismDqToCenter, double trolleyDh, double targetDh, double measInclination,
            double measGauge, Side pRefRail, Side hRefRail)
        {
            // Both cants use the same cant base, so RefCant reflects the design inclination and
            // Cant the measured one.
            double refCant = CalculateCant(pr.Inclination, hRefRail, pr.CantBase);
            double cant = CalculateCant(measInclination, hRefRail, pr.CantBase);


            // The frame is tilted by the measured inclination, so dirRight runs across the canted
            // rail plane and dirUp stands perpendicular to it rather than vertical.
            CoordinateSystem3D cs = new CoordinateSystem3D(pr.DirectionForward, measInclination);
            Vector3D dirRight = cs.Axis1;
            Vector3D dirUp = cs.Axis3;

            Point3D prism = pr.OriginalPoint;
            // For example, trolleyDh 0.2, targetDh 0.1 and prismDqToCenter 0.05 move the prism 0.3
            // down along the tilted up axis and 0.05 to the left to reach the trolley centre.
            Point3D trolley = prism - (trolleyDh + targetDh) * dirUp - prismDqToCenter * dirRight;

            // These are the gauge points of the measured track, half the measured gauge either
            // side; with 1.435 that is 0.7175 each.
            Point3D refLeftGauge = trolley - (measGauge / 2.0) * dirRight;
            Point3D refRightGauge = trolley + (measGauge / 2.0) * dirRight;

            // Here cantBase is only the extra width of the cant base over the reference gauge. For
            // example, CantBase 1.5 and ReferenceGauge 1.435 give 0.065, and with a measured gauge
            // of 1.44 the railheads lie (1.44 + 0.065) / 2 = 0.7525 from the trolley centre.
            double cantBase = pr.CantBase - pr.ReferenceGauge;
            Point3D measLeftRailhead3D = trolley - ((measGauge + cantBase) / 2.0) * dirRight;
            Point3D measRightRailhead3D = trolley + ((measGauge + cantBase) / 2.0) * dirRight;

            double elevationOnGradient;
            // axis3D is the horizontal axis position derived from the measured gauge. Its
            // elevation is replaced by the one taken at the height reference rail to form the
            // reported LinePoint.
            Point3D axis3D = CalculateTrackAxis3D(trolley, measGauge, pr, dirRight, pRefRail, hRefRail, out elevationOnGradient); //Axis3D is different from AlignPoint!
            Point3D axisOnGradient = new Point3D(axis3D.X, axis3D.Y, elevationOnGradient);

            // Both virtual axes come from the design. The one fetched with perp2Grad true is
            // reported as RefLinePoint, and the other is the origin for all four lateral
            // measurements.
            Point3D axisAlign = pr.GetTrackAxisVirtual(pRefRail, hRefRail, elevationFromGradient: false);
            Point3D axisAlign3D = pr.GetTrackAxisVirtual(pRefRail, hRefRail, elevationFromGradient: true);
            Vector3D directionRight = pr.DirectionRight;

            // Any side other than Left selects the right rail. The design rail comes from pr, and
            // the trolley rail is the gauge point of the same side.
            Point3D measuredReferenceRail = pRefRail == Side.Left ? pr.LeftRailAtInnerEdge : pr.RightRailAtInnerEdge;
            Point3D trolleyReferenceRail = pRefRail == Side.Left ? refLeftGauge : refRightGauge;

            // The reference laterals use the design right direction, while the measured laterals
            // use the tilted measured right direction. The 2D variants ignore height; the 3D ones
            // project the full difference.
            double refLateral2D = Measure2D(axisAlign, measuredReferenceRail, directionRight);
            double refLateral3D = Measure3D(axisAlign, measuredReferenceRail, directionRight);
            double lateral2D = Measure2D(axisAlign, trolleyReferenceRail, dirRight);
            double lateral3D = Measure3D(axisAlign, trolleyReferenceRail, dirRight);

            // Cross distance of the prism itself, measured from the gauge-derived axis3D rather
            // than from the design axis.
            double slopeLateral2D = Measure2D(axis3D, prism, dirRight);
            double slopeLateral3D = Measure3D(axis3D, prism, dirRight);

            double slopeHeightOverCrossRailLineMP;
            // On the height reference rail (right for anything but Left), the vector from the
            // design railhead to the measured railhead is projected onto the measured up
            // direction, giving the measured rail's height over the design rail line.
            if (hRefRail == Side.Left)
            {
                Vector3D railline2cross = new Vector3D(pr.LeftRailAtMidOfRailHead, measLeftRailhead3D);
                slopeHeightOverCrossRailLineMP = railline2cross.DotProduct(dirUp);
            }
            else
            {
                Vector3D raillineTarget = new Vector3D(pr.RightRailAtMidOfRailHead, measRightRailhead3D);
                slopeHeightOverCrossRailLineMP = raillineTarget.DotProduct(dirUp);
            }
            // RefGauge widens the reference gauge by both extensions, whereas Gauge is the
            // measured value. Unlike the other two methods, the reference rail points here are
            // taken with the third argument true.
            GaugeExtensionDetails gauge = pr.GaugeExtension;
            return new TrafoResultFull
            {
                RefPointLeft = pr.TransformPointFromAxis3D(-pr.CantBase / 2.0, 0, true, true).Convert(),
                RefLinePoint = axisAlign3D.Convert(),
                RefPointRight = pr.TransformPointFromAxis3D(pr.CantBase / 2.0, 0, true, true).Convert(),
                RefGauge = pr.ReferenceGauge + gauge.Left + gauge.Right,
                RefCant = refCant,
                PositionRefLine = pRefRail.Convert(),
                HeightRefLine = hRefRail.Convert(),
                StationOnChainage = pr.GlobalStation.Value,
                Station = pr.LocalStation,
                PointLeft = measLeftRailhead3D.Convert("LeftRailHead3D"),
                LinePoint = axisOnGradient.Convert("Axis3D"),
                PointRight = measRightRailhead3D.Convert("RightRailHead3D"),
                MeasuredPoint = pr.OriginalPoint.Convert(name, targetDh),
                Gauge = measGauge,
                Cant = cant,
                RefLateral = refLateral2D,
                RefSlopeLateral = refLateral3D,
                Lateral = lateral2D,
                SlopeLateral = lateral3D,
                DeltaH = double.NaN,
                CrossDistanceMP = slopeLateral2D,
                SlopeCrossDistanceMP = slopeLateral3D,
                SlopeHeightOverCrossRaillineMP = slopeHeightOverCrossRailLineMP
            };
        }

        /// <summary>
        /// Math.Sin expects radians, so the inclination is taken in radians. For example, cant base
        /// 1.5 and inclination 0.1 give about 0.1498 for Left and -0.1498 for Right; any other side
        /// returns the absolute value.
        /// </summary>
        private static double CalculateCant(double inclination, Side virtualHeightReferenceRail, double cantBase)
        {
            switch (virtualHeightReferenceRail)
            {
                case Side.Left:
                    return cantBase * Math.Sin(inclination);
                case Side.Right:
                    return cantBase * Math.Sin(-inclination);
                default:
                    return Math.Abs(cantBase * Math.Sin(inclination));
            }
        }

        /// <summary>
        /// Moves the trolley centre to the virtual axis position of the position reference rail,
        /// taking gauge widening into account, and separately returns the elevation found half a
        /// cant base toward the height reference rail.
        /// </summary>
        private static Point3D CalculateTrackAxis3D(Point3D trackCenter, double measGauge, ILocalTrackInfo ti, Vector3D measDirRight, Side virtualPositionReferenceRail,
            Side virtualHeightReferenceRail, out double elevationOnGradient)
        {
            double referenceGauge = ti.ReferenceGauge;
            GaugeExtensionDetails gaugeExtension = ti.GaugeExtension;

            // 1. calculate Horizontal position (="virtual axis3D")
            Point3D virtualAxis3D;
            switch (virtualPositionReferenceRail)
            {
                case Side.Left:
                    // The step goes from the centre out to the left gauge point, then back inward
                    // by the left extension and half the reference gauge. With measGauge 1.445,
                    // extension 0.01 and reference gauge 1.435: -0.7225 + 0.01 + 0.7175 = 0.005 to
                    // the right.
                    virtualAxis3D = trackCenter + (-measGauge / 2.0 + gaugeExtension.Left + referenceGauge / 2.0) * measDirRight;
                    break;
                default:
                    // Any side other than Left is handled as the mirror image: out to the right
                    // gauge point, then back by the right extension and half the reference gauge.
                    virtualAxis3D = trackCenter + (+measGauge / 2.0 - gaugeExtension.Right - referenceGauge / 2.0) * measDirRight;
                    break;
            }

            // 2. calculate Height for virtual height reference rail
            double cantBase = ti.CantBase;
            double halfOfCantBaseWidth = cantBase / 2.0;
            Point3D axis3dOnGradient;

            // The shift runs along the canted right direction, so only the Z of this point is
            // kept. The returned axis keeps its own elevation.
            switch (virtualHeightReferenceRail)
            {
                case Side.Left:
                    axis3dOnGradient = virtualAxis3D - halfOfCantBaseWidth * measDirRight;
                    break;
                default:
                    axis3dOnGradient = virtualAxis3D + halfOfCantBaseWidth * measDirRight;
                    break;
            }

            elevationOnGradient = axis3dOnGradient.Z;
            return virtualAxis3D;
        }

        /// <summary>
        /// The full 3D difference is projected onto the axis without normalising it, so the result
        /// is a distance only if the axis has unit length.
        /// </summary>
        private static double Measure3D(Point3D refPoint, Point3D target, Vector3D measurementAxis)
        {
            Vector3D moveVector = new Vector3D(refPoint, target);
            return moveVector.DotProduct(measurementAxis);
        }

        /// <summary>
        /// Heights are dropped and the horizontal part of the axis is normalised, so a tilted axis
        /// still yields a true horizontal distance.
        /// </summary>
        private static double Measure2D(Point3D refPoint, Point3D target, Vector3D measurementAxis)
        {
            Vector2D normalizedMessurementAxis = measurementAxis.ToVector2D().Normalize();
            Vector2D moveVector = new Vector2D(target.X - refPoint.X, target.Y - refPoint.Y);
            return moveVector.DotProduct(normalizedMessurementAxis);
        }

        /// <summary>
        /// A null coordinate counts as default, as does one whose three components are all exactly
        /// 0.0; there is no tolerance.
        /// </summary>
        internal static bool IsDefault(this Coo3D coo)
        {
            if (coo == null)
                return true;
            return (coo.dEast.Equals(0.0) && coo.dNorth.Equals(0.0) && coo.dHeight.Equals(0.0));
        }
    }
}
