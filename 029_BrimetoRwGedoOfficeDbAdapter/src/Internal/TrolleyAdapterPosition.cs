/*
 * Numeric codes naming where an adapter sits on the trolley.
 */
namespace Brimeto.Rw.GedoOffice.DbAdapter.Internal;

public enum TrolleyAdapterPosition {
    Undefined = 0,
    FixedSide = 1,
    MovingSide = 2,
    Center = 3,
    FixedSideRight = 4,
}
