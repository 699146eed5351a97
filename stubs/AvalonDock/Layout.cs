// Stand-in for AvalonDock's layout model (package Dirkster.AvalonDock, not served): the root, its
// anchorables, documents and floating windows, and the layout update strategy interface.
using System.Collections.ObjectModel;

namespace AvalonDock.Layout
{
    public abstract class LayoutContent
    {
        /// <summary>
        /// These plain auto-properties raise no change notification, unlike AvalonDock, where
        /// setting ContentId or Title on layout content notifies its listeners, such as bindings.
        /// </summary>
        public string ContentId { get; set; }
        public string Title { get; set; }
        public object Content { get; set; }
        public bool IsHidden { get; set; }
    }

    public class LayoutAnchorable : LayoutContent
    {
    }

    public class LayoutDocument : LayoutContent
    {
    }

    public class LayoutFloatingWindow
    {
        public ObservableCollection<LayoutContent> Children { get; } = [];

        public bool IsValid => Children.Count > 0;
    }

    public class LayoutRoot
    {
        public ObservableCollection<LayoutAnchorable> Anchorables { get; } = [];

        public ObservableCollection<LayoutFloatingWindow> FloatingWindows { get; } = [];
    }

    public interface ILayoutUpdateStrategy
    {
        bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, object destinationContainer);

        void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown);

        bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, object destinationContainer);

        void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown);
    }
}
