/*
 * Describes a track offset parallel to another track by a lateral and a height distance. Two flags
 * tell whether each offset is taken perpendicular to cant and perpendicular to gradient. The
 * values are stored without checks. The class only compares, clones and writes and reads them in
 * binary form, and it cannot be remapped to a new local chainage.
 */
using System;
using Brimeto.Rw.Core.Serialization;

namespace Brimeto.Rw.Core.Track.Metadata.Generic.ParallelOffset
{
    public sealed class ParallelOffsetTrackMetadata : GenericMetadata
    {
        /// <summary>
        /// The size never depends on the values, so one constant serves every instance.
        /// </summary>
        private const int Size = 12 + 8 + 8 + 1 + 1;

        public ParallelOffsetTrackMetadata(double lateral, double height, bool perpendicularToCant, bool perpendicularToGradient) : 
            base(Size, GenericMetadataType.ParallelOffsetTrack, 1)
        {
            this.Lateral = lateral;
            this.Height = height;
            this.PerpendicularToCant = perpendicularToCant;
            this.PerpendicularToGradient = perpendicularToGradient;
        }

        public double Lateral { get; }

        public double Height { get; }

        public bool PerpendicularToCant { get; }

        public bool PerpendicularToGradient { get; }

        internal override bool SupportsLocalChainageTransform => false;

        internal override void ModifyLocalChainage(Func<double, double> localChainageTransform)
        {
            throw new NotSupportedException();
        }

        internal override GenericMetadata Clone() 
            => new ParallelOffsetTrackMetadata(Lateral, Height, PerpendicularToCant, PerpendicularToGradient);


        #region IGenericMetadata

        public override bool Equals(GenericMetadata other)
        {
            // The flags are compared first. The doubles use Double.Equals, so NaN matches NaN and
            // 0.0 matches -0.0.
            if (!(other is ParallelOffsetTrackMetadata that) || 
                that.PerpendicularToCant != this.PerpendicularToCant ||
                that.PerpendicularToGradient != this.PerpendicularToGradient)
                return false;

            if (!that.Lateral.Equals(this.Lateral))
                return false;

            return that.Height.Equals(this.Height);
        }

        #endregion


        #region Serialization

        /// <summary>
        /// The write order is lateral, height, cant flag, gradient flag; Read must take the fields
        /// back in the same order.
        /// </summary>
        protected override int WriteCustomData(byte[] buffer, int offset)
        {
            offset = ByteConverter.Write(buffer, offset, this.Lateral);
            offset = ByteConverter.Write(buffer, offset, this.Height);
            offset = ByteConverter.Write(buffer, offset, this.PerpendicularToCant);
            offset = ByteConverter.Write(buffer, offset, this.PerpendicularToGradient);
            return offset;
        }

        internal static int Read(int typeVersion, byte[] buffer, int offset, out GenericMetadata item)
        {
            // Only version 1 is understood; any other version throws rather than being read with a
            // layout that may not match.
            if (typeVersion != 1)
                throw new NotSupportedException();

            offset = ByteConverter.Read(buffer, offset, out double lat);
            offset = ByteConverter.Read(buffer, offset, out double height);
            offset = ByteConverter.Read(buffer, offset, out bool perpendicularToCant);
            offset = ByteConverter.Read(buffer, offset, out bool perpendicularToGradient);

            item = new ParallelOffsetTrackMetadata(lat, height, perpendicularToCant, perpendicularToGradient);
            return offset;
        }

        #endregion
    }
}
