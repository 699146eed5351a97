// Stand-in for the attached properties of the gong-wpf-dragdrop package (not served). A drag from
// an IsDragSource element carries the item under the mouse (or what the drag handler puts into
// IDragInfo.Data); on an IsDropTarget element the drop handler gets that payload together with the
// item under the mouse, and its Effects decide what the drag shows and whether the drop happens.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        private const string DataFormat = "GongSolutions.Wpf.DragDrop";
        private static Point _dragStart;
        private static object _dragItem;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static IDragSource GetDragHandler(UIElement target) => (IDragSource)target.GetValue(DragHandlerProperty);

        public static void SetDragHandler(UIElement target, IDragSource value) => target.SetValue(DragHandlerProperty, value);

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
                return;

            element.PreviewMouseLeftButtonDown -= OnDragSourceMouseDown;
            element.PreviewMouseMove -= OnDragSourceMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnDragSourceMouseDown;
                element.PreviewMouseMove += OnDragSourceMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
                return;

            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragEnter -= OnDragOver;
            element.PreviewDragOver -= OnDragOver;
            element.PreviewDrop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += OnDragOver;
                element.PreviewDragOver += OnDragOver;
                element.PreviewDrop += OnDrop;
            }
        }

        private static void OnDragSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            _dragStart = e.GetPosition(element);
            _dragItem = ItemUnder(e.OriginalSource as DependencyObject);
        }

        private static void OnDragSourceMouseMove(object sender, MouseEventArgs e)
        {
            var element = (UIElement)sender;
            if (e.LeftButton != MouseButtonState.Pressed || _dragItem == null)
                return;

            Vector moved = e.GetPosition(element) - _dragStart;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            var dragInfo = new DragInfo { SourceItem = _dragItem, Data = _dragItem, Effects = DragDropEffects.Copy | DragDropEffects.Move };
            _dragItem = null;
            IDragSource handler = GetDragHandler(element);
            try
            {
                // With no DragHandler set, this stub drags only the item under the mouse and
                // allows Copy and Move. The package instead falls back to its default drag
                // handler, which also carries every selected item of a multi-selection control.
                if (handler != null)
                {
                    if (!handler.CanStartDrag(dragInfo))
                        return;
                    handler.StartDrag(dragInfo);
                }

                if (dragInfo.Data == null || dragInfo.Effects == DragDropEffects.None)
                    return;

                DragDropEffects result = System.Windows.DragDrop.DoDragDrop(element, new DataObject(DataFormat, dragInfo.Data), dragInfo.Effects);
                if (result == DragDropEffects.None)
                    handler?.DragCancelled();
                handler?.DragDropOperationFinished(result, dragInfo);
            }
            catch (Exception ex) when (handler != null && handler.TryCatchOccurredException(ex))
            {
            }
        }

        private static DropInfo CreateDropInfo(DragEventArgs e)
        {
            return new DropInfo
            {
                Data = e.Data.GetDataPresent(DataFormat) ? e.Data.GetData(DataFormat) : e.Data,
                TargetItem = ItemUnder(e.OriginalSource as DependencyObject),
                Effects = DragDropEffects.None
            };
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            IDropTarget handler = GetDropHandler((UIElement)sender);
            // With no DropHandler set, this stub leaves the event unhandled, so nothing is ever
            // inserted on such a target. The package instead falls back to its default drop
            // handler, which adds or moves the dropped items in the target's items source.
            if (handler == null)
                return;

            DropInfo dropInfo = CreateDropInfo(e);
            handler.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            IDropTarget handler = GetDropHandler((UIElement)sender);
            if (handler == null)
                return;

            DropInfo dropInfo = CreateDropInfo(e);
            handler.DragOver(dropInfo);
            if (dropInfo.Effects != DragDropEffects.None)
                handler.Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        /// <summary>
        /// The data item of the nearest item container above the given element, or null.
        /// </summary>
        private static object ItemUnder(DependencyObject element)
        {
            while (element != null)
            {
                ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(element);
                if (owner != null)
                    return owner.ItemContainerGenerator.ItemFromContainer(element);

                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }

            return null;
        }
    }
}
