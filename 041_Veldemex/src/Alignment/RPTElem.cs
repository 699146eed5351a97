/*
 * One point of a standard cross profile (.RPT): name, height and cross offset.
 */
namespace Alignment
{
	public class RPTElem
	{
		public string Name;
		public double Hoehe;
		public double Quer;

		public RPTElem(string name, double hoehe, double quer)
		{
			Name = name;
			Hoehe = hoehe;
			Quer = quer;
		}
	}
}
