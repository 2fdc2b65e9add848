/*
 * Three property-model classes built on Actipro's PropertyDescriptorPropertyModel.
 * PropertyEditorDynamicPropertyModel is the base for the rows the data factory builds: it picks a
 * TypeConverter, asks for CustomPropertyEditor as the value editor, and reports the descriptor's
 * own Name. PropertyEditorCollectionPropertyModel sends its value to CollectionPropertyEditor.
 * RemoteDeviceDynamicPropertyModel sets CustomPropertyEditor as TypeEditorType instead of
 * ValueEditorType.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using IxneNor.CBus.PropertyEditor.Editors;

namespace IxneNor.CBus.PropertyEditor
{
    public class PropertyEditorCollectionPropertyModel : PropertyDescriptorPropertyModel
    {
        public PropertyEditorCollectionPropertyModel(object target, PropertyDescriptor pd) : base(target, pd)
        {
        }

        public override Type ValueEditorType
        {
            get
            {
                return typeof(CollectionPropertyEditor);
            }
        }
    }


    public class RemoteDeviceDynamicPropertyModel : PropertyDescriptorPropertyModel
    {
        public RemoteDeviceDynamicPropertyModel(object target, PropertyDescriptor pd) : base(target, pd)
        {
           
        }

        public override string DisplayName
        {
            get
            {
                return DisplayNameCore;
            }
        }

        public override string Name
        {
            get
            {
                return PropertyDescriptor.Name;
            }
        }

        protected override string DisplayNameCore
        {
            get
            {
                return base.DisplayNameCore;
            }
        }

        public override Type TypeEditorType
        {
            get
            {
                return typeof(CustomPropertyEditor);
            }
        }
    }

    public class PropertyEditorDynamicPropertyModel : PropertyDescriptorPropertyModel
    {
        /// <summary>
        /// Subclasses override this hook; by default it is the converter TypeDescriptor finds for
        /// the value's type.
        /// </summary>
        protected virtual TypeConverter ConverterCore => TypeDescriptor.GetConverter(this.ValueType);
        public PropertyEditorDynamicPropertyModel(object target, PropertyDescriptor propertyDescriptor)
            : base(target, propertyDescriptor)
        {
        }

        /// <inheritdoc />
        public override TypeConverter Converter
        {
            get
            {
                // A TypeConverterAttribute on the property takes precedence over ConverterCore, so
                // even a promoted item that forces an ExpandableObjectConverter uses the
                // attribute's converter.
                var converterAttr = this.PropertyDescriptor.Attributes.OfType<TypeConverterAttribute>().FirstOrDefault();
                if (converterAttr != null)
                {
                    // The type is resolved from the attribute's stored type name and a new
                    // converter instance is created on every read.
                    var convtype = Type.GetType(converterAttr.ConverterTypeName);
                    return Activator.CreateInstance(convtype) as TypeConverter;
                }
                return this.ConverterCore;
            }
        }
        public override Type ValueEditorType
        {
            get
            {
                return typeof(CustomPropertyEditor);
            }
        }

        public override string DisplayName
        {
            get
            {
                // DisplayName returns DisplayNameCore directly, so subclasses change the label by
                // overriding DisplayNameCore.
                return DisplayNameCore;
            }
        }

        public override string Name
        {
            get
            {
                // Name is taken straight from the PropertyDescriptor, so it matches the underlying
                // property name.
                return PropertyDescriptor.Name;
            }
        }

        protected override string DisplayNameCore
        {
            get
            {
                return base.DisplayNameCore;
            }
        }
    }
}
