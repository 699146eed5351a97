/*
 * Lists the angle unit choices: degrees, degrees-minutes-seconds and gon; DEGREE is
 * another name for DEG.
 */
namespace Veldemex.Units
{
	public enum AngleEnum
	{
		DEG,DMS,GON,
		DEGREE = DEG
	}
}
