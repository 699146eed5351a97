/*
 * Converts between a base double value and formatted text with a unit extension.
 */
namespace Veldemex.Units.Interfaces
{
	public interface IUnitConverter
	{
		string GetValueAsString(double basicValue, int decimals, bool addExtension);
		double GetBaseValue(string value);
		string Extension {get;set;}
	}
}
