/*
 * Shows one element of a list-valued property as its own property-grid row, identified by the
 * element's position in the list. The value is read and written through the property's value cast
 * to IList at that index. The same index offsets the sort order and can suffix the label. The
 * caller can force an ExpandableObjectConverter. If the element raises PropertyChanged, a
 * DisplayName change is passed on so the row's label refreshes, and Dispose removes that handler.
 */
namespace IxneNor.CBus.PropertyEditor.Controls
{
    using System.Collections;
    using System.ComponentModel;

    using ActiproSoftware.Windows.Controls.Grids.PropertyData;

    using IxneNor.CBus.PropertyEditor.Editors;
    public class PropertyEditorDynamicPromotedItemPropertyModel : PropertyEditorDynamicPropertyModel
    {
        private int itemIndex;
        private bool useExpandableObjectConverter;
        private INotifyPropertyChanged subscribedItem;
        public PropertyEditorDynamicPromotedItemPropertyModel(
            object target,
            PropertyDescriptor propertydescriptor,
            int itemindex,
            bool useExpandableObjectConverter)
            : base(target, propertydescriptor)
        {
            this.itemIndex = itemindex;
            this.useExpandableObjectConverter = useExpandableObjectConverter;
            // itemIndex is assigned first because reading the value here fetches the element at
            // that index; the subscription is on the element, not on the list.
            if (this.Value is INotifyPropertyChanged deviceproperty)
            {
                deviceproperty.PropertyChanged += Deviceproperty_PropertyChanged;
                this.subscribedItem = deviceproperty;
            }
        }

        private void Deviceproperty_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change named "DisplayName" on the element is passed on as this row's
            // DisplayName change.
            if (e.PropertyName == nameof(DisplayName))
            {
                this.NotifyPropertyChanged(nameof(DisplayName));
            }
        }

        protected override TypeConverter ConverterCore
        {
            get
            {
                // When forced, a new ExpandableObjectConverter is returned on each read, so the
                // element's properties open as child rows.
                return this.useExpandableObjectConverter ? new ExpandableObjectConverter() : base.ConverterCore;
            }
        }

        /// <summary>
        /// The list position is added to the property's sort order, for example base 10 and index 2
        /// give 12, so elements sort in list order.
        /// </summary>
        protected override int SortOrderCore => base.SortOrderCore + this.itemIndex;

        /// <summary>
        /// An IPropertyEditorObject supplies its own label, and an IIndexedDisplayNameSupported
        /// element builds one from the base label and the index. Otherwise the index is appended,
        /// for example "Channels" at index 1 gives "Channels 1".
        /// </summary>
        protected override string DisplayNameCore => this.Value switch
        {
            IPropertyEditorObject l => l.DisplayName,
            IIndexedDisplayNameSupported indexedDisplayNameSupportedObject => indexedDisplayNameSupportedObject.ToDisplayName(base.DisplayNameCore,
                                                                                                                              this.itemIndex),
            _ => base.DisplayNameCore + " " + this.itemIndex
        };

        protected override object ValueCore
        {
            get => ((IList)base.ValueCore)[this.itemIndex];

            set
            {
                // Writes are ignored while the inherited isUpdating flag is set, and null values
                // are ignored too, so an element cannot be set to null from the grid.
                if (!this.isUpdating)
                {
                    if (value != null)
                    {
                        ((IList)base.ValueCore)[this.itemIndex] = value;
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Unhooks the handler and clears the reference so Dispose can be called again without
            // unhooking twice.
            if (this.subscribedItem != null)
            {
                this.subscribedItem.PropertyChanged -= Deviceproperty_PropertyChanged;
                this.subscribedItem = null;
            }
            base.Dispose(disposing);
        }
    }
}
