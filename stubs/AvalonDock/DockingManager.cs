// Stand-in for AvalonDock's DockingManager (package Dirkster.AvalonDock, not served): a plain content
// control that keeps one layout anchorable per item of AnchorablesSource and shows the documents and
// visible tools in a tab control, refreshed when an item's IsVisible changes. No docking, dragging or
// floating.
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using AvalonDock.Layout;

[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "AvalonDock")]
[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "AvalonDock.Layout")]
[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "AvalonDock.Controls")]
[assembly: XmlnsDefinition("https://github.com/Dirkster99/AvalonDock", "AvalonDock.Converters")]

namespace AvalonDock
{
    public class DockingManager : ContentControl
    {
        public static readonly DependencyProperty AnchorablesSourceProperty = DependencyProperty.Register(
            nameof(AnchorablesSource), typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnSourceChanged(e)));

        public static readonly DependencyProperty DocumentsSourceProperty = DependencyProperty.Register(
            nameof(DocumentsSource), typeof(IEnumerable), typeof(DockingManager),
            new PropertyMetadata(null, (d, e) => ((DockingManager)d).OnSourceChanged(e)));

        private readonly TabControl _tabs = new TabControl();

        private readonly HashSet<INotifyPropertyChanged> _observed = [];

        // One tab per item, kept while the item is hidden, so its view is not built again.
        private readonly Dictionary<object, TabItem> _tabItems = [];

        public DockingManager()
        {
            Content = _tabs;
        }

        public IEnumerable AnchorablesSource
        {
            get => (IEnumerable)GetValue(AnchorablesSourceProperty);
            set => SetValue(AnchorablesSourceProperty, value);
        }

        public IEnumerable DocumentsSource
        {
            get => (IEnumerable)GetValue(DocumentsSourceProperty);
            set => SetValue(DocumentsSourceProperty, value);
        }

        /// <summary>
        /// Get-only here; in AvalonDock, Layout is a dependency property that can be replaced.
        /// </summary>
        public LayoutRoot Layout { get; } = new LayoutRoot();

        public ILayoutUpdateStrategy LayoutUpdateStrategy { get; set; }

        /// <summary>
        /// Stored but never read here; AvalonDock applies the style it selects to each layout item
        /// container.
        /// </summary>
        public StyleSelector LayoutItemContainerStyleSelector { get; set; }

        private void OnSourceChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= OnCollectionChanged;
            if (e.NewValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += OnCollectionChanged;
            UpdateContents();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => UpdateContents();

        internal void UpdateContents()
        {
            // Anchorables are only ever added here. An item removed from AnchorablesSource keeps
            // its anchorable and its tab, whereas AvalonDock removes the anchorable.
            foreach (var item in AnchorablesSource?.Cast<object>() ?? [])
            {
                if (Layout.Anchorables.Any(a => ReferenceEquals(a.Content, item)))
                    continue;
                var anchorable = new LayoutAnchorable { Content = item, ContentId = ReadContentId(item) };
                var inserted = LayoutUpdateStrategy?.BeforeInsertAnchorable(Layout, anchorable, null) ?? false;
                if (!inserted)
                    Layout.Anchorables.Add(anchorable);
                LayoutUpdateStrategy?.AfterInsertAnchorable(Layout, anchorable);
            }

            _tabs.Items.Clear();
            // Documents get a tab each but no LayoutDocument, and BeforeInsertDocument and
            // AfterInsertDocument are never called, unlike AvalonDock.
            foreach (var item in (DocumentsSource?.Cast<object>() ?? []).Concat(Layout.Anchorables.Select(a => a.Content)))
            {
                if (item is INotifyPropertyChanged observable && _observed.Add(observable))
                    observable.PropertyChanged += OnItemPropertyChanged;
                if (item != null && ReadBool(item, "IsVisible") != false)
                {
                    if (!_tabItems.TryGetValue(item, out var tab))
                        _tabItems[item] = tab = new TabItem { Content = item };
                    tab.Header = ReadString(item, "Title");
                    _tabs.Items.Add(tab);
                }
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
                UpdateContents();
        }

        internal static string ReadContentId(object item) => ReadString(item, "ContentId");

        private static string ReadString(object item, string name) =>
            TypeDescriptor.GetProperties(item)[name]?.GetValue(item) as string;

        internal static bool? ReadBool(object item, string name) =>
            TypeDescriptor.GetProperties(item)[name]?.GetValue(item) as bool?;

        internal static void WriteBool(object item, string name, bool value)
        {
            if (TypeDescriptor.GetProperties(item)[name] is { IsReadOnly: false, PropertyType: var type } property && type == typeof(bool))
                property.SetValue(item, value);
        }
    }
}
