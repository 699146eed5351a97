/*
 * Lists the distance unit choices: metric, feet and US feet. METER and FOOT are the names the
 * preferences use for METRIC and US_FEET; the values 0, 1, 2 are stored in the registry.
 */
namespace Veldemex.Units
{
	public enum DistEnum
	{
		METRIC,FEET,US_FEET,
		METER = METRIC,
		FOOT = US_FEET
	}
}
