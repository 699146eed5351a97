/*
 * Draws each sub-item that carries a Color in its Tag as a small colour square. Headers, rows and
 * all other sub-items use the default ListView painting.
 */
using System.Windows.Forms;
using System.Drawing;

namespace SiDraw
{
    public class MyLayerListView : ListView
    {
        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            if (e.SubItem.Tag != null && e.SubItem.Tag.GetType().Name == "Color")
            {
                Color color = (Color)e.SubItem.Tag;
                // Clipping to the cell keeps the 10-pixel square, placed 16 pixels in and 2 down,
                // from spilling into the next column.
                e.Graphics.SetClip(e.Bounds);
                e.DrawBackground();
                using (Brush br = new SolidBrush(color))
                    e.Graphics.FillRectangle(br, e.Bounds.X + 16, e.Bounds.Y + 2, 10, 10);
                e.Graphics.DrawRectangle(Pens.Gray, e.Bounds.X + 16, e.Bounds.Y + 2, 10, 10);
            }
            else
            {
                e.DrawDefault = true;
                base.OnDrawSubItem(e);
            }
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawColumnHeader(e);
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            e.DrawDefault = true;
            base.OnDrawItem(e);
        }
    }
}
