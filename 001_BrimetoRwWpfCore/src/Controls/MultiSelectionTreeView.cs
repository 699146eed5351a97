/*
 * Extends the WPF TreeView so that several items can be selected with plain, Ctrl, Shift and
 * Ctrl+Shift clicks. Preview mouse handlers find the clicked TreeViewItem and send it to single,
 * toggle or range selection. Each of those sets the attached IsItemSelected flag, and the flag's
 * change callback mirrors the item's view model into the tree's SelectedItems collection. A
 * per-tree StartItem anchors Shift ranges. A press on an item that is already selected is held
 * back until the button is released over that same item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.Wpf.Core.Controls;

public class MultiSelectionTreeView : TreeView
{
    /// <summary>
    /// Holds an item that was pressed while already selected, so its selection change waits for the
    /// release. It is static, so one pending click is shared by every tree of this type.
    /// </summary>
    private static TreeViewItem _deferredClickedTreeViewItem;

    /// <summary>
    /// Per-item flag kept apart from TreeViewItem.IsSelected; every change to it is mirrored into
    /// SelectedItems by OnIsItemSelectedPropertyChanged.
    /// </summary>
    public static readonly DependencyProperty IsItemSelectedProperty = DependencyProperty.RegisterAttached("IsItemSelected",
        typeof(bool),
        typeof(MultiSelectionTreeView),
        new PropertyMetadata(false, OnIsItemSelectedPropertyChanged));
        
    public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.RegisterAttached("SelectedItems",
        typeof(ObservableCollectionEx<ITreeViewItemViewModel>),
        typeof(MultiSelectionTreeView),
        new PropertyMetadata(new ObservableCollectionEx<ITreeViewItemViewModel>()));
        
    /// <summary>
    /// Range anchor stored per tree. Plain and Ctrl clicks that select an item set it, and
    /// deselecting everything leaves it in place.
    /// </summary>
    private static readonly DependencyProperty StartItemProperty = DependencyProperty.RegisterAttached("StartItem", 
        typeof(TreeViewItem),
        typeof(MultiSelectionTreeView),
        new PropertyMetadata());

    static MultiSelectionTreeView()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(MultiSelectionTreeView), new FrameworkPropertyMetadata(typeof(MultiSelectionTreeView)));
    }

    public MultiSelectionTreeView()
    {
        SetCurrentValue(SelectedItemsProperty, new ObservableCollectionEx<ITreeViewItemViewModel>());
        Loaded += OnTreeViewLoaded;
        // Registered with handledEventsToo set to true, so these handlers still run after an
        // element inside an item has marked the event handled.
        AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(PreviewMouseButtonDown), true);
        AddHandler(PreviewMouseRightButtonDownEvent, new MouseButtonEventHandler(PreviewMouseButtonDown), true);
        AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(PreviewMouseButtonUp), true);
        AddHandler(PreviewMouseRightButtonUpEvent, new MouseButtonEventHandler(PreviewMouseButtonUp), true);
    }

    [AttachedPropertyBrowsableForType(typeof(TreeViewItem))]
    public static bool GetIsItemSelected(TreeViewItem element)
    {
        if (element is null)
        {
            return false;
        }

        return (bool) element.GetValue(IsItemSelectedProperty);
    }

    public static void SetIsItemSelected(TreeViewItem element, bool value)
    {
        element?.SetValue(IsItemSelectedProperty, value);
    }

    /// <summary>
    /// Selecting a view model whose CanBeSelected is false clears the native IsSelected instead and
    /// leaves the flag unchanged. Deselecting is always applied.
    /// </summary>
    private static void SafeSetIsItemSelected(TreeViewItem element, bool value)
    {
        if (value is false)
        {
            SetIsItemSelected(element, false);
            return;
        }

        if (element.Header is ITreeViewItemViewModel viewModel &&
            viewModel.CanBeSelected is false)
        {
            element.IsSelected = false;
            return;
        }

        SetIsItemSelected(element, true);
    }

    [AttachedPropertyBrowsableForType(typeof(MultiSelectionTreeView))]
    public static ObservableCollectionEx<ITreeViewItemViewModel> GetSelectedItems(TreeView treeView)
    {
        return (ObservableCollectionEx<ITreeViewItemViewModel>)treeView?.GetValue(SelectedItemsProperty);
    }

    public static void SetSelectedItems(TreeView treeView, ObservableCollectionEx<ITreeViewItemViewModel> value)
    {
        treeView?.SetValue(SelectedItemsProperty, value);
    }

    private static TreeViewItem GetStartItem(TreeView treeView)
    {
        return (TreeViewItem)treeView.GetValue(StartItemProperty);
    }

    private static void SetStartItem(TreeView treeView, TreeViewItem value)
    {
        treeView.SetValue(StartItemProperty, value);
    }

    private void OnTreeViewLoaded(object sender, RoutedEventArgs e)
    {
        // Removes itself so that the handler runs only once, even if the tree is loaded again.
        Loaded -= OnTreeViewLoaded;
        var treeView = (TreeView)sender;
        var selectedItems = GetSelectedItems(treeView);
        if (selectedItems is not null)
        {
            // Items flagged before the tree loaded are added with a single bulk notification.
            IEnumerable<ITreeViewItemViewModel> newSelectedItems = EnumerateAllItemsRecursive(treeView).Where(item => GetIsItemSelected(item) && item.Header is not null).Select(item => (ITreeViewItemViewModel)item.Header);
            selectedItems.AddRangeBulkEvent(newSelectedItems);
        }
    }

    private static void PreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not TreeView treeView)
        {
            return;
        }
        // A null result counts as a click on empty space and clears the whole selection. That
        // includes any click inside a Button.
        var originalSource = e.OriginalSource as DependencyObject;
        TreeViewItem treeViewItem = FindTreeViewItem(originalSource);
        if (treeViewItem is null)
        {
            DeselectAllItems(treeView);
            return;
        }

        // Presses less than 18 units from the item's left edge leave the selection untouched.
        if (e.GetPosition(treeViewItem).X < 18)
        {
            return;
        }

        if (GetIsItemSelected(treeViewItem))
        {
            // A right press on a selected item keeps the selection and is marked handled, so later
            // handlers that skip handled events cannot change it.
            if (e.RightButton == MouseButtonState.Pressed)
            {
                e.Handled = true;
                return;
            }

            // Deferred so that a press does not collapse a multi-selection at once.
            // PreviewMouseButtonUp applies it only if the release lands on the same item.
            _deferredClickedTreeViewItem = treeViewItem;
        }
        else
        {
            _deferredClickedTreeViewItem = null;
            UpdateSelection(treeView, treeViewItem);
        }
    }

    private static void PreviewMouseButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (_deferredClickedTreeViewItem is null)
        {
            return;
        }

        var originalSource = e.OriginalSource as DependencyObject;
        TreeViewItem treeViewItem = FindTreeViewItem(originalSource);
        var treeView = sender as TreeView;
        if (treeView is null || _deferredClickedTreeViewItem.Equals(treeViewItem) is false)
        {
            return;
        }

        _deferredClickedTreeViewItem = null;
        UpdateSelection(treeView, treeViewItem);
    }

    private static void OnIsItemSelectedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not TreeViewItem treeViewItem)
        {
            return;
        }

        // Clearing the flag also clears TreeViewItem.IsSelected; setting the flag leaves
        // IsSelected as it is.
        var newValue = (bool) e.NewValue;
        if (newValue is false)
        {
            treeViewItem.IsSelected = false;
        }

        TreeView treeView = FindTreeView(treeViewItem);
        if (treeView is null ||
            treeViewItem.Header is not ITreeViewItemViewModel viewModel)
        {
            return;
        }

        ObservableCollectionEx<ITreeViewItemViewModel> selectedItems = GetSelectedItems(treeView);
        // The Contains check keeps duplicates out when the same view model is flagged twice, and
        // it ignores clears for view models the collection does not hold.
        var containItem = selectedItems.Contains(viewModel);
        if (newValue && containItem is false)
        {
            selectedItems.Add(viewModel);
        }
        else if (newValue is false && containItem)
        {
            selectedItems.Remove(viewModel);
        }
    }

    private static void UpdateSelection(TreeView treeView, TreeViewItem clickedTreeViewItem)
    {
        if (clickedTreeViewItem.Header is ITreeViewItemViewModel viewModel && viewModel.CanBeSelected is false)
        {
            return;
        }

        // Modifiers must match exactly, so an extra key such as Alt falls through to single
        // selection. Ctrl+Shift adds the range to the current selection, while Shift alone
        // replaces the selection with the range.
        if (Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
        {
            SelectItemRange(treeView, clickedTreeViewItem, false);
        }
        else if (Keyboard.Modifiers == ModifierKeys.Shift)
        {
            SelectItemRange(treeView, clickedTreeViewItem, true);
        }
        else if (Keyboard.Modifiers == ModifierKeys.Control)
        {
            ToggleSelectionForAdditionalItem(treeView, clickedTreeViewItem);
        }
        else
        {
            SelectSingleItem(treeView, clickedTreeViewItem);
        }
    }

    private static void SelectSingleItem(TreeView treeView, TreeViewItem treeViewItem)
    {
        // A plain click on a selected item clears that item and every other item except its direct
        // parent. The anchor does not move.
        if (GetIsItemSelected(treeViewItem))
        {
            DeselectAllItems(treeView, treeViewItem);
            SafeSetIsItemSelected(treeViewItem, false);
        }
        else
        {
            DeselectAllItems(treeView);
            SafeSetIsItemSelected(treeViewItem, true);
            SetStartItem(treeView, treeViewItem);
        }
    }

    private static void ToggleSelectionForAdditionalItem(TreeView treeView, TreeViewItem treeViewItem)
    {
        // Only an item that becomes selected becomes the new anchor; deselecting keeps the old
        // anchor.
        var selectedValue = !GetIsItemSelected(treeViewItem);
        SafeSetIsItemSelected(treeViewItem, selectedValue);
        if (selectedValue)
        {
            SetStartItem(treeView, treeViewItem);
        }
    }

    private static void SelectItemRange(TreeView treeView, TreeViewItem treeViewItem, bool reset)
    {
        if (reset)
        {
            DeselectAllItems(treeView);
        }

        TreeViewItem startItem = GetStartItem(treeView);
        if (startItem is null)
        {
            SetStartItem(treeView, treeViewItem);
            SafeSetIsItemSelected(treeViewItem, true);
            return;
        }

        if (startItem.Equals(treeViewItem))
        {
            SafeSetIsItemSelected(treeViewItem, true);
        }
        else
        {
            IEnumerable<TreeViewItem> items = EnumerateAllItemsRecursive(treeView);
            var isInRange = false;
            // Walks the items in depth-first order and flips isInRange at each endpoint, so both
            // endpoints and everything between them are selected. Example: for the order A, B, C,
            // D, E with anchor D and a click on B, B turns the range on and is selected, C is
            // selected, D turns it off and is selected, and E is skipped. If only one endpoint is
            // among the generated items, everything after it is selected.
            foreach (TreeViewItem item in items)
            {
                if (item.Equals(treeViewItem) || item.Equals(startItem))
                {
                    isInRange = !isInRange;
                    SafeSetIsItemSelected(item, true);
                }
                else if (isInRange)
                {
                    SafeSetIsItemSelected(item, true);
                }
            }
        }
    }

    private static void DeselectAllItems(ItemsControl treeView, TreeViewItem except = null)
    {
        // With an exception, the item itself and any item whose Items contain the exception's
        // DataContext keep their flag. Without one, every generated item is cleared.
        var exceptContext = except?.DataContext;
        foreach (TreeViewItem item in EnumerateAllItemsRecursive(treeView))
        {
            if (exceptContext is null)
            {
                SetIsItemSelected(item, false);
                continue;
            }

            if (object.Equals(item, except) is false &&
                item.Items.Contains(exceptContext) is false)
            {
                SetIsItemSelected(item, false);
            }
        }
    }

    private static IEnumerable<TreeViewItem> EnumerateAllItemsRecursive(ItemsControl container)
    {
        for (var i = 0; i < container.Items.Count; ++i)
        {
            // Returns null for items whose containers are not generated yet, such as children of a
            // node that was never expanded. Those items and their subtrees are skipped.
            DependencyObject item = container.ItemContainerGenerator.ContainerFromIndex(i);
            if (item is not TreeViewItem treeViewItem)
            {
                continue;
            }

            // Yields a parent before its children, which gives the top-to-bottom order that range
            // selection relies on.
            yield return treeViewItem;
            foreach (TreeViewItem subTreeViewItem in EnumerateAllItemsRecursive(treeViewItem))
            {
                yield return subTreeViewItem;
            }
        }
    }

    private static TreeViewItem FindTreeViewItem(DependencyObject obj)
    {
        while (true)
        {
            if (obj is null or Button)
            {
                return null;
            }

            if (obj is TreeViewItem treeViewItem)
            {
                return treeViewItem;
            }

            // Non-visual content elements such as text runs have only logical parents.
            if (obj is Visual or Visual3D)
            {
                obj = VisualTreeHelper.GetParent(obj);
            }
            else
            {
                obj = LogicalTreeHelper.GetParent(obj);
            }
        }
    }

    private static TreeView FindTreeView(DependencyObject obj)
    {
        while (true)
        {
            if (obj is null)
            {
                return null;
            }

            if (obj is TreeView treeView)
            {
                return treeView;
            }
            obj = VisualTreeHelper.GetParent(obj);
        }
    }
}
