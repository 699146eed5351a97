/*
 * Holds one validated survey point of a track: identifier, code, track-centre coordinates, gauge,
 * counter-clockwise inclination in radians, chainage and the two reference rails. The constructor
 * rejects bad input before any property is set, so every instance already meets the rules the
 * serializer relies on when it writes a row as ten ';'-joined columns and reads it back. Rows sort
 * by chainage alone, while equality compares every value exactly.
 */
namespace Brimeto.Rw.IO.GedoRecTrackData
{
    using System;
    using System.Globalization;

    /// <summary>
    /// <para>This class represents a single row of the REC track data with name, code,
    /// track center, gauge, inclination, chainage, and the reference rail.</para>
    /// <para>Each <see cref="RecTrackDataRow"/> may be translated into or from a textual
    /// representation for storing it in an export file.</para>
    /// <para>The class is immutable, so all its instance fields have to be set
    /// at the constructor. All instance fields are read-only.</para>
    /// <para>This class is not not meant to be subclassed.</para>
    /// <para>This class is thread-safe to the extent that an operation that calls only
    /// a single static method or reads a single static variable, but does not modify
    /// static state, is automatically thread-safe. Any operation that calls two or
    /// more such methods or reads two or more different static fields or properties is not
    /// thread-safe. If any kind of state is modified, all bets are off.</para>
    /// </summary>
    public sealed class RecTrackDataRow : IComparable<RecTrackDataRow>, IEquatable<RecTrackDataRow>
    {
        private const double InvalidGaugeMin = 0.0; // [meter]
        private const double InvalidGaugeMax = 5.0; // [meter]
        private const double InvalidInclinationMax = 0.5235987755982988; // 30.0.Degree2Radians()

        /// <summary>
        /// Checks run in order and the first failure throws, so a row with both a bad name and a
        /// bad gauge reports only the name; a name of only whitespace is rejected, while spaces
        /// around other text are kept.
        /// </summary>
        public RecTrackDataRow(string pointNumber, string code, double trackCenterEasting, double trackCenterNorthing, double trackCenterElevation, double gauge, double inclinationCcw, double chainage, Core.Side heightReferenceRail, Core.Side positionReferenceRail)
        {
            if (string.IsNullOrEmpty(pointNumber) || pointNumber.Trim().Length == 0)
                throw new ArgumentException("name is null or empty");

            // A name starting with '#' is refused because the serializer skips every line starting
            // with '#' as a comment, so such a row would vanish when the file is read back.
            if (pointNumber.StartsWith("#"))
                throw new ArgumentException("invalid name starts with '#'");

            // The serializer joins columns with ';' and does not quote them, so a ';' inside the
            // name or code would shift every later column on reading.
            if (pointNumber.Contains(';'.ToString()))
                throw new ArgumentException("name must not contain ';'");

            if (code != null)
                if (code.Contains(';'.ToString()))
                    throw new ArgumentException("code must not contain ';'");

            if ((double.IsNaN(trackCenterEasting) || double.IsNaN(trackCenterNorthing) || double.IsNaN(trackCenterElevation))
             || double.IsInfinity(trackCenterEasting) || double.IsInfinity(trackCenterNorthing) || double.IsInfinity(trackCenterElevation))
                throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "invalid trackcenter [{0} {1} {2}] m", trackCenterEasting, trackCenterNorthing, trackCenterElevation));

            // Gauge must lie strictly inside the open range: 1.435 passes, while 0.0, 5.0 and any
            // negative value throw.
            if (double.IsNaN(gauge) || double.IsInfinity(gauge) || gauge <= InvalidGaugeMin || gauge >= InvalidGaugeMax)
                throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "invalid gauge {0} m", gauge));

            // The bound applies to the absolute value, so a clockwise inclination of the same size
            // is rejected just like a counter-clockwise one.
            if (double.IsNaN(inclinationCcw) || double.IsInfinity(inclinationCcw) || Math.Abs(inclinationCcw) >= InvalidInclinationMax)
                throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "invalid inclination {0} rad ({1}°)", inclinationCcw, inclinationCcw * 180.0 / Math.PI));

            if (double.IsNaN(chainage) || double.IsInfinity(chainage))
                throw new ArgumentOutOfRangeException(string.Format(CultureInfo.InvariantCulture, "invalid chainage {0} m", chainage));

            PointNumber = pointNumber;
            // A null code is stored as an empty string, so Code is never null and a row written
            // and parsed again compares equal.
            Code = code ?? string.Empty;
            TrackCenterEasting = trackCenterEasting;
            TrackCenterNorthing = trackCenterNorthing;
            TrackCenterElevation = trackCenterElevation;
            Gauge = gauge;
            InclinationCcw = inclinationCcw;
            Chainage = chainage;
            HeightReferenceRail = heightReferenceRail;
            PositionReferenceRail = positionReferenceRail;
        }

        public string PointNumber { get; }

        public string Code { get; }

        public double TrackCenterEasting { get; }

        public double TrackCenterNorthing { get; }

        public double TrackCenterElevation { get; }

        public double Gauge { get; }

        public double InclinationCcw { get; }

        public double Chainage { get; }

        public Core.Side HeightReferenceRail { get; }

        public Core.Side PositionReferenceRail { get; }

        /// <summary>
        /// A new point is built from the three coordinates on every access.
        /// </summary>
        public Core.VectorMath.Point3D TrackCenter => new Core.VectorMath.Point3D(TrackCenterEasting, TrackCenterNorthing, TrackCenterElevation);

        /// <summary>
        /// Orders by chainage only, so two rows at the same chainage compare as 0 even when
        /// everything else differs; NaN is excluded by the constructor, so no unordered value
        /// occurs, and a null other sorts before this row.
        /// </summary>
        public int CompareTo(RecTrackDataRow other)
        {
            if (other == null) return 1;
            double thisCh = Chainage, otherCh = other.Chainage;
            return thisCh < otherCh ? -1 : thisCh > otherCh ? 1 : 0;
        }

        public override bool Equals(object obj) => Equals(obj as RecTrackDataRow);

        /// <summary>
        /// Compares all ten values with no tolerance, so a gauge of 1.435 and one of 1.4350000001
        /// make the rows unequal.
        /// </summary>
        public bool Equals(RecTrackDataRow other)
        {
            if (other == null) return false;
            if (PointNumber != other.PointNumber || Code != other.Code
             || !TrackCenterEasting.Equals(other.TrackCenterEasting) || !TrackCenterNorthing.Equals(other.TrackCenterNorthing) || !TrackCenterElevation.Equals(other.TrackCenterElevation)
             || !Gauge.Equals(other.Gauge) || !InclinationCcw.Equals(other.InclinationCcw) || !Chainage.Equals(other.Chainage)
             || HeightReferenceRail != other.HeightReferenceRail || PositionReferenceRail != other.PositionReferenceRail)
                return false;
            return true;
        }

        /// <summary>
        /// Folds each value in by multiplying by 397 and xoring; unchecked lets the multiplication
        /// wrap on overflow instead of throwing, and the same values as Equals are used, so equal
        /// rows hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = (PointNumber != null ? PointNumber.GetHashCode() : 0);
                hash = (hash * 397) ^ (Code != null ? Code.GetHashCode() : 0);
                hash = (hash * 397) ^ TrackCenterEasting.GetHashCode();
                hash = (hash * 397) ^ TrackCenterNorthing.GetHashCode();
                hash = (hash * 397) ^ TrackCenterElevation.GetHashCode();
                hash = (hash * 397) ^ Gauge.GetHashCode();
                hash = (hash * 397) ^ InclinationCcw.GetHashCode();
                hash = (hash * 397) ^ Chainage.GetHashCode();
                hash = (hash * 397) ^ (int)HeightReferenceRail;
                hash = (hash * 397) ^ (int)PositionReferenceRail;
                return hash;
            }
        }

        /// <summary>
        /// Uses the invariant culture and shows inclination in degrees, so 0.01 rad prints as
        /// incl=0.573°; the code appears in parentheses only when non-empty.
        /// </summary>
        public override string ToString()
        {
            string codePart = string.IsNullOrEmpty(Code) ? string.Empty : $" ({Code})";
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}: ch={2:F3}m, g={3:F3}m, incl={4:F3}°, heightRef={5}",
                PointNumber, codePart, Chainage, Gauge, InclinationCcw * 180.0 / Math.PI, HeightReferenceRail);
        }
    }
}
