/*
 * Extends ILayoutable so that one manager can be nested inside another. Children are added with a
 * constraints object whose meaning each manager defines, and they can be removed one at a time or
 * all at once.
 */
namespace System.Windows.Forms
{
	/// <summary>
	/// An ILayoutManager contains a number of ILayoutables. It is responsible for resizing and
	/// repositioning the ILayoutables when the manager is resized, moved or its container of
	/// ILayoutables is moved or resized. The ILayoutManager is itself a ILayoutable.
	/// </summary>
	public interface ILayoutManager : ILayoutable
	{
		void AddLayoutable(ILayoutable l, object constraints);
		void RemoveLayoutable(ILayoutable l);
		void RemoveAll();
	}
}
