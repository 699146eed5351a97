/*
 * Numeric up-down box that hides its first child control and clears its surface to the window
 * colour before the base paint runs.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ValraVan.UI.LiraExport.Internal
{
    internal class NumericUpDownWithoutArrows : NumericUpDown
    {
        public NumericUpDownWithoutArrows()
        {
            if (Controls.Count > 0)
            {
                Controls[0].Visible = false;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(SystemColors.Window);
            base.OnPaint(e);
        }
    }
}
