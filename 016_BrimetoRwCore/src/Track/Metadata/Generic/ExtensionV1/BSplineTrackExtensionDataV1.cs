/*
 * Carries three arrays of doubles for spline track extension data: knot stations on the chainage
 * line, knot stations on the local track, and cant offsets on the local track. It compares them
 * element by element and deep-copies them on Clone. It writes and reads them one after another as
 * whole arrays.
 */
using System;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.Core.Track.Metadata.Generic.ExtensionV1
{
    internal sealed class BSplineTrackExtensionDataV1 : GenericMetadata
    {
        private const int Version = 1;

        internal readonly double[] ChainageLinePreciseKnotStations, LocalTrackPreciseKnotStations, LocalTrackCantOffsets;

        internal BSplineTrackExtensionDataV1(
            double[] chainageLinePreciseKnotStations,
            double[] localTrackPreciseKnotStations,
            double[] localTrackCantOffsets)
            : base(GetSize(chainageLinePreciseKnotStations, localTrackPreciseKnotStations, localTrackCantOffsets),
                GenericMetadataType.BSplineTrackExtensionDataV1,
                Version)
        {
            // The arrays are kept by reference, so later changes by the caller show up in this
            // instance; Clone is the only path that copies them.
            this.ChainageLinePreciseKnotStations = chainageLinePreciseKnotStations;
            this.LocalTrackPreciseKnotStations = localTrackPreciseKnotStations;
            this.LocalTrackCantOffsets = localTrackCantOffsets;
        }

        internal override bool SupportsLocalChainageTransform => false;

        internal override void ModifyLocalChainage(Func<double, double> localChainageTransform)
        {
            throw new NotSupportedException();
        }

        public override bool Equals(GenericMetadata other)
        {
            if (!(other is BSplineTrackExtensionDataV1 that))
                return false;

            // Equality needs all three array comparisons to succeed; they run in field order and
            // stop at the first mismatch.
            return
                ArrayUtils.EqualsExcatly(this.ChainageLinePreciseKnotStations, that.ChainageLinePreciseKnotStations) &&
                ArrayUtils.EqualsExcatly(this.LocalTrackPreciseKnotStations, that.LocalTrackPreciseKnotStations) &&
                ArrayUtils.EqualsExcatly(this.LocalTrackCantOffsets, that.LocalTrackCantOffsets);
        }

        
        internal override GenericMetadata Clone()
        {
            // Cloning each array gives the copy its own storage, so changes to one instance's
            // arrays do not reach the other.
            double[] item1 = (double[])this.ChainageLinePreciseKnotStations.Clone();
            double[] item2 = (double[])this.LocalTrackPreciseKnotStations.Clone();
            double[] item3 = (double[])this.LocalTrackCantOffsets.Clone();

            return new BSplineTrackExtensionDataV1(item1, item2, item3);
        }

        #region Serialization

        /// <summary>
        /// The three arrays go out in field order and Read takes them back in the same order;
        /// changing only one side breaks every stored record.
        /// </summary>
        protected override int WriteCustomData(byte[] buffer, int offset)
        {
            offset = ByteConverter.Write(buffer, offset, this.ChainageLinePreciseKnotStations);
            offset = ByteConverter.Write(buffer, offset, this.LocalTrackPreciseKnotStations);
            offset = ByteConverter.Write(buffer, offset, this.LocalTrackCantOffsets);
            return offset;
        }

        internal static int Read(int typeVersion, byte[] buffer, int offset, out GenericMetadata item)
        {
            // Any version not above the current one is accepted and read with this layout.
            if (typeVersion > Version)
                throw new NotSupportedException(typeVersion.ToString());

            offset = ByteConverter.Read(buffer, offset, out double[] chainageLinePreciseKnotStations);
            offset = ByteConverter.Read(buffer, offset, out double[] localTrackPreciseKnotStations);
            offset = ByteConverter.Read(buffer, offset, out double[] localTrackCantOffsets);

            item = new BSplineTrackExtensionDataV1(chainageLinePreciseKnotStations, localTrackPreciseKnotStations, localTrackCantOffsets);
            return offset;
        }

        /// <summary>
        /// This must cover exactly what WriteCustomData writes, so it uses the same ByteConverter
        /// size for each array.
        /// </summary>
        private static int GetSize(double[] arr1, double[] arr2, double[] arr3) 
            => 12 + ByteConverter.SizeOf(arr1) + ByteConverter.SizeOf(arr2) + ByteConverter.SizeOf(arr3);

        #endregion
    }
}
