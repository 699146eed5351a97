// Stand-in for the handler contract of the gong-wpf-dragdrop package (not served): the drag and
// drop information handed to a view model and the handler interfaces it implements.
using System;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragInfo
    {
        object SourceItem { get; }

        object Data { get; set; }

        DragDropEffects Effects { get; set; }
    }

    public interface IDropInfo
    {
        object Data { get; }

        object TargetItem { get; }

        DragDropEffects Effects { get; set; }

        Type DropTargetAdorner { get; set; }
    }

    public interface IDragSource
    {
        void StartDrag(IDragInfo dragInfo);

        bool CanStartDrag(IDragInfo dragInfo);

        void Dropped(IDropInfo dropInfo);

        void DragDropOperationFinished(DragDropEffects operationResult, IDragInfo dragInfo);

        void DragCancelled();

        bool TryCatchOccurredException(Exception exception);
    }

    public interface IDropTarget
    {
        void DragEnter(IDropInfo dropInfo)
        {
            DragOver(dropInfo);
        }

        void DragOver(IDropInfo dropInfo);

        void DragLeave(IDropInfo dropInfo)
        {
        }

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>
    /// Kinds of drop marker; the stand-in draws none, it only keeps the kind asked for.
    /// </summary>
    public static class DropTargetAdorners
    {
        public static Type Highlight => typeof(DropTargetHighlightAdorner);

        public static Type Insert => typeof(DropTargetInsertionAdorner);
    }

    public sealed class DropTargetHighlightAdorner
    {
    }

    public sealed class DropTargetInsertionAdorner
    {
    }

    internal class DragInfo : IDragInfo
    {
        public object SourceItem { get; set; }

        public object Data { get; set; }

        public DragDropEffects Effects { get; set; }
    }

    internal class DropInfo : IDropInfo
    {
        public object Data { get; set; }

        public object TargetItem { get; set; }

        public DragDropEffects Effects { get; set; }

        public Type DropTargetAdorner { get; set; }
    }
}
