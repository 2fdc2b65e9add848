/*
 * Orders Actipro property grid models so that categories follow the sequence of names given to the
 * constructor. All other models go to the base comparer, which is set to compare only on
 * SortOrder. Before a category editor is compared, its SortOrder is overwritten with the largest
 * SortOrder among its children, so the editor sorts where its highest child would.
 */
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;

namespace IxneNor.CBus.Commission.Classes;

public class CategorySortComparer : DataModelSortComparer
{
    /// <summary>
    /// Maps each category name to its position in the constructor's sequence; a repeated name makes
    /// Add throw.
    /// </summary>
    private readonly Dictionary<string, int> order = new Dictionary<string, int>();
    
    public CategorySortComparer(IEnumerable<string> categories)
    {
        var index = 0;
        foreach (var category in categories)
        {
            order.Add(category, index++);
        }

        this.CanCompareDisplayName = false;
        this.CanCompareIndex = false;
        this.CanCompareSortImportance = false;
        this.CanCompareSortOrder = true;
    }
    
    public bool IsCategory(IDataModel left, IDataModel right)
    {
        return left is ICategoryModel && right is ICategoryModel;
    }

    public bool IsCategoryEditor(IDataModel left, IDataModel right)
    {
        return left is ICategoryEditorModel || right is ICategoryEditorModel;
    }
    
    public override int Compare(IDataModel left, IDataModel right)
    {
        if (IsCategory(left, right))
        {
            //Categories always have the same SortImportance - so both categories we compare now are in same Category "Basic".
            try
            {
                // Uses the difference of positions: categories at 0 and 2 give -2, so the left one
                // sorts first.
                return order[left.Name] - order[right.Name];
            }
            catch 
            {
                // A name missing from the map lands here, and the positive count sorts the left
                // model after the right.
                return order.Count;
            }
        }
       
        if (IsCategoryEditor(left, right))
        {
            //make sure every categoryeditormodel has sortorder of maxnumber of children sort orders
            if (left is ICategoryEditorModel)
            {
                ((CategoryEditorModel)left).SortOrder = left.Children.Max(x => x.SortOrder);
            }
            if (right is ICategoryEditorModel)
            {
                ((CategoryEditorModel)right).SortOrder = right.Children.Max(x => x.SortOrder);
            }
            return base.Compare(left, right);
        }
        return base.Compare(left, right);   
    }
}
