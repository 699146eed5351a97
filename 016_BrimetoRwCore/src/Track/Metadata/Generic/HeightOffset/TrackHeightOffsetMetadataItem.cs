/*
 * One height offset sample: a local station, left and right rail offsets in metres, a point name
 * and a code. It parses itself from a comma-separated line. It writes and reads a binary record
 * whose strings are UTF-8 with a length byte, capped at 255 bytes. Applied to a local track
 * description, it lowers the track center and corrects the inclination.
 */
using System;
using System.Globalization;
using System.Text;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Track.TrackInfo;

namespace Brimeto.Rw.Core.Track.Metadata.Generic.HeightOffset
{
    public sealed class TrackHeightOffsetMetadataItem : IEquatable<TrackHeightOffsetMetadataItem>
    {
        private static readonly NumberFormatInfo Nf = NumberFormatInfo.InvariantInfo;
        private static readonly Encoding Encoding = Encoding.UTF8;

        internal static bool TryParse(string line, out TrackHeightOffsetMetadataItem item)
        {
            item = null;
            if (String.IsNullOrEmpty(line))
                return false;

            // The fields are station, left offset, right offset, then an optional point name and
            // code. For "12.5,3,-1.5,P1" the item gets station 12.5, offsets 0.003 and -0.0015,
            // name P1 and an empty code.
            var tok = line.Split(new [] {','});
            if (tok.Length < 3)
                return false;

            if (!Double.TryParse(tok[0], NumberStyles.Float, Nf, out var localStation) || 
                !Double.TryParse(tok[1], NumberStyles.Float, Nf, out var offL) || 
                !Double.TryParse(tok[2], NumberStyles.Float, Nf, out var offR))
                return false;

            // The text gives offsets in millimetres while the item stores metres; ToString
            // multiplies by 1000 to show them in millimetres again.
            var offsetLeft = offL / 1000d;
            var offsetRight = offR / 1000d;
            // Quote characters are removed anywhere in the field, not only at its ends.
            var pointName = tok.Length > 3 ? tok[3].Replace("\"", String.Empty) : String.Empty;
            var code = tok.Length > 4 ? tok[4].Replace("\"", String.Empty) : String.Empty;

            item = new TrackHeightOffsetMetadataItem(localStation, offsetLeft, offsetRight, pointName, code);
            return true;
        }


        internal static int GetByteCount(TrackHeightOffsetMetadataItem item)
        {
            var pointNameCount = Encoding.GetByteCount(item.PointName);
            var codeCount = Encoding.GetByteCount(item.Code);

            // This must match what EncodeStringWithByteLength writes: each string adds one length
            // byte plus at most 255 bytes, because longer strings are cut.
            return 8 + 8 + 8 + 1 + Math.Min(pointNameCount, 255) + 1 + Math.Min(codeCount, 255);
        }

        internal static int Write(byte[] buffer, int offset, TrackHeightOffsetMetadataItem item)
        {
            var pointNameCount = Encoding.GetByteCount(item.PointName);
            var codeCount = Encoding.GetByteCount(item.Code);

            offset = ByteConverter.Write(buffer, offset, item.LocalStation);
            offset = ByteConverter.Write(buffer, offset, item.OffsetLeft);
            offset = ByteConverter.Write(buffer, offset, item.OffsetRight);
            offset = EncodeStringWithByteLength(item.PointName, pointNameCount, buffer, offset);
            offset = EncodeStringWithByteLength(item.Code, codeCount, buffer, offset);
            return offset;
        }

        private static int EncodeStringWithByteLength(string str, int strByteCount, byte[] buffer, int offset)
        {
            // A length byte cannot hold more than 255, so a longer string is encoded in full and
            // only its first 255 bytes are copied; the cut may fall inside a multi-byte character.
            if (strByteCount > Byte.MaxValue)
            {
                buffer[offset++] = Byte.MaxValue;
                Array.Copy(Encoding.GetBytes(str), 0, buffer, offset, Byte.MaxValue);
                return offset + Byte.MaxValue;
            }
            else
            {
                buffer[offset++] = (byte)strByteCount;
                offset += Encoding.GetBytes(str, 0, str.Length, buffer, offset);
                return offset;
            }
        }

        internal static int Read(byte[] buffer, int offset, out TrackHeightOffsetMetadataItem item)
        {
            offset = ByteConverter.Read(buffer, offset, out double localStation);
            offset = ByteConverter.Read(buffer, offset, out double offL);
            offset = ByteConverter.Read(buffer, offset, out double offR);
            
            var pointNameCount = buffer[offset++];
            var pointName = Encoding.GetString(buffer, offset, pointNameCount);
            offset += pointNameCount;

            var strLen = buffer[offset++];
            var code = Encoding.GetString(buffer, offset, strLen);
            offset += strLen;

            // A string cut inside a multi-byte character decodes with a trailing replacement
            // character, and that character is removed here.
            pointName = pointName.TrimEnd('�');
            code = code.TrimEnd('�');

            // Offsets are read back as metres, with no division by 1000 as in TryParse.
            item = new TrackHeightOffsetMetadataItem(localStation, offL, offR, pointName, code);
            return offset;
        }

        
        public TrackHeightOffsetMetadataItem(double localStation, double offsetLeft, double offsetRight, string pointName, string code)
        {
            this.LocalStation = localStation;
            this.OffsetLeft = offsetLeft;
            this.OffsetRight = offsetRight;
            this.PointName = pointName ?? String.Empty;
            this.Code = code ?? String.Empty;
        }

        public double LocalStation { get; }
        public double OffsetLeft { get; }
        public double OffsetRight { get; }
        public string PointName { get; }
        public string Code { get; }


        public ILocalTrackInfo ApplyOffsets(ILocalTrackInfo ti)
        {
            if (ti == null)
                return null;

            var offL = this.OffsetLeft;
            var offR = this.OffsetRight;

            const double halfFactor = 0.5d;
            // The track center moves down along DirectionUpwards by the mean of both offsets; left
            // 0.004 and right 0.002 lower it by 0.003.
            var absMiddle = halfFactor * offL + halfFactor * offR;

            var trackCenter = ti.TrackCenter - absMiddle * ti.DirectionUpwards;
            var pitch = ti.Inclination - GetDeltaInclination(ti.CantBase);

            // All other values pass through unchanged. Only the gauge extension decides which
            // result type is built, and only the second form carries the left and right extension
            // values.
            if (ti.GaugeExtension.IsZero)
                return new LocalTrackInfoCenter(
                    ti.ParametricSplineLocation,
                    ti.LocalStation,
                    trackCenter,
                    ti.DirectionForward,
                    pitch,
                    ti.Gauge,
                    ti.GetCantOffset(),
                    ti.HeightReferenceRail,
                    ti.PositionReferenceRail,
                    ti.ReferenceGauge,
                    ti.CantBase);

            return new LocalTrackInfoCenterWithGaugeExtension(
                ti.ParametricSplineLocation,
                ti.LocalStation,
                trackCenter,
                ti.DirectionForward,
                pitch,
                ti.Gauge,
                ti.GetCantOffset(),
                ti.GaugeExtension.Left,
                ti.GaugeExtension.Right,
                ti.HeightReferenceRail,
                ti.PositionReferenceRail,
                ti.ReferenceGauge,
                ti.CantBase);
        }

        /// <summary>
        /// Returns the angle whose sine is the right-minus-left offset divided by the cant base.
        /// With offsets 0.004 and 0.002 and a cant base of 1.5, this is asin(-0.00133), about
        /// -0.00133 rad. A zero cant base, or a difference larger than the cant base, makes
        /// Math.Asin return NaN.
        /// </summary>
        public double GetDeltaInclination(double cantBase) 
            => Math.Asin((this.OffsetRight - this.OffsetLeft) / cantBase);

        /// <summary>
        /// The sign follows the chosen height reference rail: left 0.004 and right 0.002 give 0.002
        /// with the left rail as reference and -0.002 with the right.
        /// </summary>
        public double GetDeltaCant(bool heightRefLeft) 
            => heightRefLeft ? this.OffsetLeft - this.OffsetRight : this.OffsetRight - this.OffsetLeft;

        public bool Equals(TrackHeightOffsetMetadataItem other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // ReSharper disable CompareOfFloatsByEqualityOperator

            if (PointName != other.PointName || Code != other.Code)
                return false;

            // Names and codes were compared ordinally above; the doubles use Double.Equals, so NaN
            // values still match each other.
            if (!LocalStation.Equals(other.LocalStation))
                return false;

            if (!OffsetLeft.Equals((other.OffsetLeft)))
                return false;

            return OffsetRight.Equals(other.OffsetRight);
            // ReSharper restore CompareOfFloatsByEqualityOperator
        }

        public override string ToString() 
            => String.Format(Nf, "{0} at {1:F3}m: L{2:+0.0;-0.0;0.0}mm | R{3:+0.0;-0.0;0.0}mm", this.PointName, this.LocalStation, 1000d*this.OffsetLeft, 1000d*this.OffsetRight);

        internal TrackHeightOffsetMetadataItem Clone() 
            => new TrackHeightOffsetMetadataItem(this.LocalStation, this.OffsetLeft, this.OffsetRight, this.PointName, this.Code);
    }
}
