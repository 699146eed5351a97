/*
 * Layout update strategy of the main window's docking manager. While CustomLayout is set (a saved
 * layout was restored), new anchorables are left where the restored layout puts them; otherwise the
 * docking manager places them by default.
 */
using AvalonDock.Layout;

namespace Brimeto.Rw.GedoScan2.App.Avalon
{
    public class AvalonLayoutUpdateStrategy : ILayoutUpdateStrategy
    {
        public bool CustomLayout { get; set; }

        public bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, object destinationContainer)
        {
            return false;
        }

        public void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown)
        {
        }

        public bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, object destinationContainer)
        {
            return false;
        }

        public void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown)
        {
        }
    }
}
