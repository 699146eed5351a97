/*
 * Two independent opt-in scrolling behaviors attach to ListBox and DataGrid through boolean
 * attached properties. AutoScroll hooks the selector's SelectionChanged event so that each new
 * selection is scrolled into view. ScrollToEnd works in two stages: the property change only hooks
 * Loaded and Unloaded, and Loaded then subscribes to the item collection's change notifications,
 * so every add, remove or reset scrolls to the last item. A static dictionary keyed by control
 * holds each control's handler, so that Unloaded or clearing the property can detach exactly that
 * delegate.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.Wpf.Core.Behaviors
{
    public static class ItemsControlBehavior
    {
        #region AutoScroll

        public static readonly DependencyProperty AutoScrollProperty =
            DependencyProperty.RegisterAttached("AutoScroll", typeof(bool), typeof(ItemsControlBehavior),
                new UIPropertyMetadata(false, AutoScrollPropertyChanged));

        [AttachedPropertyBrowsableForType(typeof(ListBox))]
        [AttachedPropertyBrowsableForType(typeof(DataGrid))]
        public static bool GetAutoScroll(DependencyObject obj)
        {
            return (bool)obj.GetValue(AutoScrollProperty);
        }

        [AttachedPropertyBrowsableForType(typeof(ListBox))]
        [AttachedPropertyBrowsableForType(typeof(DataGrid))]
        public static void SetAutoScroll(DependencyObject obj, bool value)
        {
            obj.SetValue(AutoScrollProperty, value);
        }

        private static void AutoScrollPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var newV = (bool)e.NewValue;

            // Controls that are not Selectors are ignored silently, whereas ScrollToEnd throws for
            // unsupported controls.
            if (dependencyObject is not System.Windows.Controls.Primitives.Selector selector) return;
            // Only a real false-to-true or true-to-false transition adds or removes the handler,
            // which keeps at most one subscription per control.
            if ((bool)e.OldValue == newV) return;
            if (newV)
            {
                selector.SelectionChanged += AutoScroll_SelectionChanged;
                return;
            }

            selector.SelectionChanged -= AutoScroll_SelectionChanged;
        }

        private static void AutoScroll_SelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            var selector = sender as System.Windows.Controls.Primitives.Selector;

            var item = selector?.SelectedItem;
            // A cleared selection leaves nothing to scroll to.
            if (item == null) return;

            (selector as ListBox)?.ScrollIntoView(item);
            (selector as DataGrid)?.ScrollIntoView(item);
        }

        #endregion

        #region ScrollToEnd

        public static readonly DependencyProperty ScrollToEndProperty =
            DependencyProperty.RegisterAttached("ScrollToEnd", typeof(bool), typeof(ItemsControlBehavior),
                new PropertyMetadata(false, ScrollToEndOnPropertyChanged));

        [AttachedPropertyBrowsableForType(typeof(ListBox))]
        [AttachedPropertyBrowsableForType(typeof(DataGrid))]
        public static void SetScrollToEnd(DependencyObject dp, bool value)
        {
            dp.SetValue(ScrollToEndProperty, value);
        }

        [AttachedPropertyBrowsableForType(typeof(ListBox))]
        [AttachedPropertyBrowsableForType(typeof(DataGrid))]
        public static bool GetScrollToEnd(DependencyObject dp)
        {
            return (bool)dp.GetValue(ScrollToEndProperty);
        }

        private static void ScrollToEndOnPropertyChanged(DependencyObject dp, DependencyPropertyChangedEventArgs args)
        {
            // Only ListBox and DataGrid are accepted because ScrollToEnd below can scroll only
            // those two. Any other control throws as soon as the property is set, even when it is
            // set to false.
            var isSupportedType = dp is DataGrid || dp is ListBox;
            var itemsControl = dp as ItemsControl;

            if (itemsControl == null || !isSupportedType)
                throw new NotSupportedException($"{dp} is not supported for auto-scroll-to-end behavior");

            if ((bool)args.NewValue)
            {
                // Turning the property on only hooks Loaded, so item tracking starts at the
                // control's next Loaded event rather than immediately.
                itemsControl.Loaded += ScrollToEnd_OnLoaded;
                itemsControl.Unloaded += ScrollToEnd_OnUnloaded;
            }
            else
            {
                // Turning the property off detaches the collection handler first, while the
                // dictionary still holds the delegate needed to remove it.
                ScrollToEnd_CollectionUnsubscribe(itemsControl);

                itemsControl.Unloaded -= ScrollToEnd_OnUnloaded;
                itemsControl.Loaded -= ScrollToEnd_OnLoaded;
            }
        }

        private static void ScrollToEnd_OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var dp = (ItemsControl)sender;
            // The handler subscribes only while the property is still true for this control.
            if (GetScrollToEnd(dp)) ScrollToEnd_CollectionSubscribe((ItemsControl)sender);
        }

        private static void ScrollToEnd_OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            ScrollToEnd_CollectionUnsubscribe((ItemsControl)sender);
        }

        /// <summary>
        /// Maps each tracked control to the delegate it subscribed, so that unsubscribing removes
        /// that same instance. A control's presence here also marks it as already subscribed.
        /// </summary>
        private static readonly Dictionary<ItemsControl, NotifyCollectionChangedEventHandler> HandlersDictionary =
            new Dictionary<ItemsControl, NotifyCollectionChangedEventHandler>();

        private static void ScrollToEnd_CollectionSubscribe(ItemsControl itemsControl)
        {
            // Repeated Loaded events without an Unloaded between them must not stack a second
            // handler.
            if (HandlersDictionary.ContainsKey(itemsControl)) return;

            ((INotifyCollectionChanged)itemsControl.Items).CollectionChanged += CollectionChanged;

            HandlersDictionary.Add(itemsControl, CollectionChanged);
            // Scrolls once at load time so that items already present are brought to the end.
            ScrollToEnd(itemsControl);
            return;

            // This local function captures itemsControl, so each control gets its own delegate
            // instance, which is why the dictionary has to store it.
            void CollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
            {
                ScrollToEnd(itemsControl);
            }
        }

        private static void ScrollToEnd_CollectionUnsubscribe(ItemsControl itemsControl)
        {
            // Remove returns false for a control that never subscribed. That makes Unloaded before
            // Loaded, or turning the property off twice, a no-op.
            if (!HandlersDictionary.Remove(itemsControl, out var dlg)) return;
            ((INotifyCollectionChanged)itemsControl.Items).CollectionChanged -= dlg;
        }

        private static void ScrollToEnd(ItemsControl itemsControl)
        {
            var collection = itemsControl.Items;
            var itemsCount = collection.Count;
            // An empty collection has no last item, and the index below would be -1.
            if (itemsCount == 0) return;

            // Example: with 5 items the index is 4, so the newest appended item is the one
            // targeted.
            var lastItem = collection[itemsCount - 1];

            switch (itemsControl)
            {
                case ListBox listBox:
                    listBox.ScrollIntoView(lastItem);
                    break;
                case DataGrid dataGrid:
                    dataGrid.ScrollIntoView(lastItem);
                    break;
                default:
                    throw new NotSupportedException($"{itemsControl.GetType()} is not supported");
            }
        }

        #endregion
    }
}
