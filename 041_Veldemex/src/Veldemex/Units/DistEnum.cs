/*
 * Lists the distance unit choices: metric, feet and US feet.
 */
namespace Veldemex.Units
{
	public enum DistEnum
	{
		METRIC,FEET,US_FEET
	}
}
