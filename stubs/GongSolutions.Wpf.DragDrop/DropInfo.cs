// Stand-in for GongSolutions.Wpf.DragDrop: the drop handler contract and what it is told about a drop.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    /// <summary>Decides whether dragged data may be dropped, and takes the drop.</summary>
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    /// <summary>Where, relative to the target item, the drop lands.</summary>
    [Flags]
    public enum RelativeInsertPosition
    {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
    }

    /// <summary>How the drop target is marked while dragging over it.</summary>
    public enum DropTargetAdorners
    {
        None,
        Insert,
    }

    /// <summary>A drag over, or a drop on, an items control.</summary>
    public interface IDropInfo
    {
        /// <summary>The dragged item.</summary>
        object Data { get; }

        /// <summary>The item under the pointer, or null.</summary>
        object TargetItem { get; }

        /// <summary>Index of the item under the pointer (the item count when below the last one).</summary>
        int InsertIndex { get; }

        RelativeInsertPosition InsertPosition { get; }

        /// <summary>Set by the handler in DragOver; None refuses the drop.</summary>
        DragDropEffects Effects { get; set; }

        DropTargetAdorners DropTargetAdorner { get; set; }
    }

    internal sealed class DropInfo : IDropInfo
    {
        public object Data { get; init; }

        public object TargetItem { get; init; }

        public int InsertIndex { get; init; }

        public RelativeInsertPosition InsertPosition { get; init; }

        public DragDropEffects Effects { get; set; }

        public DropTargetAdorners DropTargetAdorner { get; set; }
    }
}
