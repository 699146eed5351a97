/*
 * Base of the layout panes: holds the control whose area the pane fills (BoxedControl) and the
 * layout manager that places the pane's elements.
 */
namespace System.Windows.Forms
{
	public class ContainerBox
	{
		public ContainerBox(Control parent)
		{
			BoxedControl = parent;
		}

		public Control BoxedControl { get; private set; }

		public ILayoutManager LayoutManager { get; set; }
	}
}
