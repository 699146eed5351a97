/*
 * Keeps the pane's Area equal to the boxed control's client rectangle by handling that control's
 * Resize event.
 */
using System;
using System.Drawing;

namespace System.Windows.Forms
{
    public class ResizeablePane : AreaPane
    {
        /// <summary>
        /// By default, the area is the parent's client rectangle and the layout is a BorderLayout.
        /// </summary>
        public ResizeablePane(Control parent) : this(parent,parent.ClientRectangle) {}
        public ResizeablePane(Control parent,Rectangle Area):this(parent,Area,new BorderLayout() ) { }
        public ResizeablePane(Control parent, Rectangle Area, ILayoutManager layout) : base(parent, Area,layout)
        {
            BoxedControl.Resize += new EventHandler(resize);
        }
        void resize(object sender, EventArgs args)
        {
            Area = BoxedControl.ClientRectangle;
        }
    }
}
