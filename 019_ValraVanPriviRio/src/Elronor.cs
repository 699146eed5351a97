/*
 * Static table from the numeric object codes 1 to 9 to Danish descriptions of the kind of object
 * surveyed, such as bridge, platform or catenary.
 */
using System.Collections.Generic;

namespace ValraVan.PriviRio
{
	public static class Elronor
	{
		public static readonly IDictionary<int, string> Codes = new Dictionary<int, string>
		{
			{1, "sammenlægning af flere genstande"},
			{2, "bro eller tunnel"},
			{3, "signal eller mærke"},
			{4, "perron"},
			{5, "perrontag"},
			{6, "mast, støttemur, rækværk eller lign."},
			{7, "køreledning"},
			{8, "sporafstand"},
			{9, "andet 9"},
		};
	}
}
