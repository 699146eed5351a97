/*
 * Represents a change of direction at a single chainage point as a horizontal element whose start
 * and end chainage are equal, whose type is DirectionChange and whose radii are zero. Its text
 * shows the stored angle converted to degrees through UnitExtensions. It serializes under its own
 * type indicator.
 */
using System.Globalization;
using Brimeto.Rw.Core.Track.Metadata.Serialization;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Core.Track.Metadata.IntervalData
{	
	public class HorizontalDirectionChangeElement : HorizontalTrackElement
	{
		public HorizontalDirectionChangeElement(double localStartChainage, double directionChange) :
			base(localStartChainage, localStartChainage, HorizontalTrackElementType.DirectionChange, 0, 0)
		{
			DirectionChange = directionChange;
		}

		public double DirectionChange { get; }

		#region public overrides

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "DirectionChage [{0,7:F3}m] {1:F}°",
			LocalStartChainage, 
			DirectionChange * UnitExtensions.ConversionFactor(Unit.Degree));
		}

		#endregion

		#region protected overrides

		protected internal override byte[] ToBytes()
		{
			return TrackMetadataSerializer.SerializeHorizontalDirectionChangeElement(this);
		}
		#endregion
	}
}
