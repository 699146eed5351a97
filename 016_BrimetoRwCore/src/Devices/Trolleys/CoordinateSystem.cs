/*
 * Coordinate frames that a trolley position can be expressed in; the ITrolley transform methods
 * take one of these.
 */
namespace Brimeto.Rw.Core.Devices.Trolleys
{
	/// <summary>
	/// Trolley coordinate system.
	/// </summary>
	 public enum CoordinateSystem {
            
            /// <summary>
            /// Unknown coordinate system
            /// </summary>
            Unknown, 
            /// <summary>
            /// Each canted and each perpendicular variant is tied to the trolley, the movement or
            /// the chainage.
            /// </summary>
            CantedTrolley, CantedMovement, CantedChainage,
            PerpendicularTrolley, PerpendicularMovement, PerpendicularChainage,
            Worldcoordinates,
            Trolley = CantedTrolley
        }
}
