/*
 * Panel that paints only in WM_PAINT through a double buffer, so redraws don't flicker.
 */
using System.Windows.Forms;

namespace SiGraphic
{
	public class GraphicsPanel : Panel
	{
		public GraphicsPanel()
		{
			SetStyle(ControlStyles.UserPaint |
				ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.OptimizedDoubleBuffer, true);

			UpdateStyles();
		}
	}
}
