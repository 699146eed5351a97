/*
 * Delegate that maps a chainage to a double, visible only within this assembly.
 */
namespace Brimeto.Rw.JalneLin.Common {
	internal delegate double Calculator(double chainage);
}
