/*
 * AreaPane fits its layout manager's work into a rectangle. Each time Area is assigned, and again
 * when the boxed control's handle is created, Layout passes the rectangle's position and size to
 * the layout manager and runs it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace System.Windows.Forms
{
	//*********************************************************************************************
	//	
	//	File:			ContainerBox.cs
	//			
	//	Description:	This file provides core functionality to create various
	//					 layout containers
	//
	//*********************************************************************************************
	//	   
	/// <summary>
	/// class AreaPane.
	/// </summary>
	public class AreaPane : ContainerBox
	{
		private Rectangle myArea;
		/// <summary>
		/// Creates a pane with an empty area.
		/// </summary>
		public AreaPane(Control parent) : this(parent,new Rectangle(0,0,0,0))
		{
		}
		public AreaPane(Control parent, Rectangle Area) : this(parent, Area, new BorderLayout())
		{
		}
		public AreaPane(Control parent, Rectangle Area, ILayoutManager layout) : base(parent)
		{
			// Area is assigned before the layout manager, so the Layout call in its setter runs
			// against whatever LayoutManager holds at that moment. The handle-created handler lays
			// the pane out again later.
			this.Area = Area;
			this.LayoutManager = layout;
			this.BoxedControl.HandleCreated +=new EventHandler(show);
		}

		void show(object sender, EventArgs args) {
			Layout();
		}
		
		public void Layout()
		{
			// With no layout manager the pane is left as it is.
			if(this.LayoutManager != null)
			{
				LayoutManager.SetLocation(new Point(Area.X,Area.Y));
				LayoutManager.SetSize(new Size(Area.Width,Area.Height));
				LayoutManager.Layout();
			}
		}
		public Rectangle Area
		{
			get { return this.myArea; }
			set { this.myArea = value; Layout();}
		}
	}
}
