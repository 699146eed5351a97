/*
 * Lists the angle unit choices: degrees, degrees-minutes-seconds and gon.
 */
namespace Veldemex.Units
{
	public enum AngleEnum
	{
		DEG,DMS,GON
	}
}
