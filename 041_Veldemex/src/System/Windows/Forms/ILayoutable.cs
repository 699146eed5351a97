/*
 * Defines the contract for an element that a layout manager can measure and place. The element
 * reports its minimum, maximum and preferred sizes and accepts the size and location that the
 * manager assigns. The manager calls SetSize and SetLocation, and Layout lets the element arrange
 * its own contents.
 */
using System.Drawing;

namespace System.Windows.Forms
{
	/// <summary>
	/// A ILayoutManager contains a number of ILayoutables. It is responsible for resizing and
	/// repositioning the ILayoutables when the manager is resized, moved or its container of
	/// ILayoutables is moved or resized. The ILayoutable is normally a normal control. Subclassing
	/// controls that are used in an ILayoutManager should implement getMinimumSize() and getMaximumSize()
	/// to give a better result. Apart from that, getPreferredSize() should give a proper answer.
	/// setLocation() and setSize() will be called by ILayoutManagers.
	/// </summary>
	public interface ILayoutable
	{
		Size GetMinimumSize();
		Size GetMaximumSize();
		Size GetPreferredSize();
		void Layout();
		void SetSize(Size s);
		void SetLocation(Point p);
	}
}
