/*
 * Horizontal reference positions on a trolley, used to tie a position to a rail or to the track.
 */
namespace Brimeto.Rw.Core.Devices.Trolleys
{
	/// <summary>
	/// Horizontal "tie point" for trolley position.
	/// </summary>
	 public enum Abscissa {
            
            /// <summary>
            /// Unknown trolley "tie point"
            /// </summary>
            Unknown,
            /// <summary>
            /// Outer, center and inner positions on the left and right rails.
            /// </summary>
            RailleftOuter, RailleftCenter, RailleftInner, RailrightInner, RailrightCenter, RailrightOuter,
            /// <summary>
            /// The same six positions, named by the fixed and movable rail instead of left and
            /// right.
            /// </summary>
            RailfixedOuter, RailfixedCenter, RailfixedInner, RailmovableInner, RailmovableCenter, RailmovableOuter,
            Trackcenter, Trackaxis,
            Corrected = RailfixedInner
        }
}
