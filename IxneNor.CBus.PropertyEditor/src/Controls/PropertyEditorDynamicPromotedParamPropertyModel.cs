/*
 * Property-grid row for a property of a promoted object. Its sort order is its own sort order plus
 * a shared base: for example base 100 and own order 3 give 103, so the promoted parameters group
 * near that base.
 */
namespace IxneNor.CBus.PropertyEditor.Controls
{
    using System.ComponentModel;

    using ActiproSoftware.Windows.Controls.Grids.PropertyData;

    using IxneNor.CBus.PropertyEditor.Editors;

    public class PropertyEditorDynamicPromotedParamPropertyModel : PropertyEditorDynamicPropertyModel
    {
        private int _baseSortOrder;

        public PropertyEditorDynamicPromotedParamPropertyModel(
            object target,
            PropertyDescriptor propertydescriptor,
            int baseSortOrder)
            : base(target, propertydescriptor)
        {
            this._baseSortOrder = baseSortOrder;
        }

        protected override int SortOrderCore => base.SortOrderCore + this._baseSortOrder;
    }
}
