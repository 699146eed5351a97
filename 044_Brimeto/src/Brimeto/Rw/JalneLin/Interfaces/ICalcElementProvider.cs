/*
 * Internal provider returning a CalculationElement for a given chainage.
 */
using Brimeto.Rw.JalneLin.Common;

namespace Brimeto.Rw.JalneLin.Interfaces {
	internal interface ICalcElementProvider {
		CalculationElement GetCalculationElement(double chainage);
	}
}
