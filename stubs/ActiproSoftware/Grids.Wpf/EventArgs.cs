// Stand-in for the Actipro grids library: event arguments of the tree list and property grid controls.
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;

namespace ActiproSoftware.Windows.Controls.Grids
{
    /// <summary>A property value about to change (cancellable) or changed.</summary>
    public class PropertyModelValueChangeEventArgs : EventArgs
    {
        public PropertyModelValueChangeEventArgs(IPropertyModel propertyModel, object oldValue, object newValue)
        {
            PropertyModel = propertyModel;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public IPropertyModel PropertyModel { get; }
        public object OldValue { get; }
        public object NewValue { get; }
        public bool Cancel { get; set; }
    }

    /// <summary>A child property about to be added/removed (cancellable when adding) or added/removed.</summary>
    public class PropertyModelChildChangeEventArgs : EventArgs
    {
        public PropertyModelChildChangeEventArgs(IPropertyModel parentPropertyModel, IPropertyModel childPropertyModel)
        {
            ParentPropertyModel = parentPropertyModel;
            ChildPropertyModel = childPropertyModel;
        }

        public IPropertyModel ParentPropertyModel { get; }
        public IPropertyModel ChildPropertyModel { get; }
        public bool Cancel { get; set; }
    }

    /// <summary>An event about one item of a tree list.</summary>
    public class TreeListBoxItemEventArgs : EventArgs
    {
        public TreeListBoxItemEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
        public bool Cancel { get; set; }
    }

    /// <summary>An item expanding/collapsing or expanded/collapsed.</summary>
    public class TreeListBoxItemExpansionEventArgs : TreeListBoxItemEventArgs
    {
        public TreeListBoxItemExpansionEventArgs(object item) : base(item)
        {
        }
    }

    /// <summary>A context menu is wanted for an item; a handler sets <see cref="Menu"/>.</summary>
    public class TreeListBoxItemMenuEventArgs : TreeListBoxItemEventArgs
    {
        public TreeListBoxItemMenuEventArgs(object item, ContextMenu menu = null) : base(item)
        {
            Menu = menu;
        }

        public ContextMenu Menu { get; set; }
    }

    /// <summary>An event about one column of a tree list view.</summary>
    public class TreeListViewColumnEventArgs : EventArgs
    {
        public TreeListViewColumnEventArgs(TreeListViewColumn column)
        {
            Column = column;
        }

        public TreeListViewColumn Column { get; }
    }

    /// <summary>A context menu is wanted for a column header; a handler sets <see cref="Menu"/>.</summary>
    public class TreeListViewColumnMenuEventArgs : TreeListViewColumnEventArgs
    {
        public TreeListViewColumnMenuEventArgs(TreeListViewColumn column, ContextMenu menu = null) : base(column)
        {
            Menu = menu;
        }

        public ContextMenu Menu { get; set; }
    }
}
