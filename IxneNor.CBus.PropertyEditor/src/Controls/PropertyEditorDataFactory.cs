/*
 * Builds Actipro property-grid data for an object, using this project's category and property
 * model classes, and reshapes the list of rows according to attributes on the target's properties.
 * A PromoteItems property becomes one row per collection element. A PromoteParams property is
 * replaced by the browsable properties of its value. A PromoteObject value that already appears as
 * a row is swapped for the rows of its own properties, which are built by calling
 * GetPropertyModels recursively. Categories take their initial expansion from
 * IPropertyEditorObject data objects and properties take it from IsExpandedAttribute, and the
 * final list is sorted by SortOrder.
 */
namespace IxneNor.CBus.PropertyEditor.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using ActiproSoftware.Windows.Controls.Grids.PropertyData;
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
    using ActiproSoftware.Windows.Extensions;

    using IxneNor.CBus.PropertyEditor.Editors;

    public class PropertyEditorDataFactory : TypeDescriptorFactory
    {
        protected override ICategoryEditorModel CreateCategoryEditorModel(
            ActiproSoftware.Windows.Controls.Grids.PropertyEditors.CategoryEditor categoryEditor,
            IDataFactoryRequest request)
        {
            return new PropertyEditorExtendedCategoryEditorModel(categoryEditor);
        }

        protected override ICategoryModel CreateCategoryModel(string name, IDataFactoryRequest request)
        {
            // Category expansion is decided once, when the model is created, from the data objects
            // in the request.
            var model = new PropertyEditorExtendedCategoryModel(name);
            model.IsExpanded = this.CategoryInitialExpandedState(model, request);
            return model;
        }

        protected override IPropertyModel CreatePropertyModel(
            object target,
            PropertyDescriptor propertyDescriptor,
            IDataFactoryRequest request)
        {
            // Every ordinary property row is a PropertyEditorDynamicPropertyModel, so its
            // converter, editor type and labels follow that class's overrides.
            var model = new PropertyEditorDynamicPropertyModel(target, propertyDescriptor);
            model.IsExpanded = PropertyInitialExpandedState(model);
            return model;
        }

        protected override IPropertyModel CreateCollectionPropertyModel(
            object target,
            PropertyDescriptor propertyDescriptor,
            IDataFactoryRequest request)
        {
            // Do not create Property models for IEnumerable if they have the PromoteItemsAttribute.
            var promotedItemsAttribute = propertyDescriptor.Attributes.OfType<PromoteItemsAttribute>();
            // No collection row is made for PromoteItems or PromoteParams properties;
            // GetPropertyModels adds their replacement rows itself.
            if (promotedItemsAttribute.Any())
            {
                return null;
            }
            var promotedParamsAttribute = propertyDescriptor.Attributes.OfType<PromoteParamsAttribute>();
            if (promotedParamsAttribute.Any())
            {
                return null;
            }
            return base.CreateCollectionPropertyModel(target, propertyDescriptor, request);
        }

        protected override IList<IPropertyModel> GetPropertyModels(
            object target,
            IDataFactoryRequest request)
        {
            // A null base list is replaced by an empty one so the promoted rows can still be
            // appended.
            var models = base.GetPropertyModels(target, request) ?? new List<IPropertyModel>();
            models.AddRange(GetPromotedItems(target));
            models.AddRange(this.GetPromotedParams(target)); 
            // Promoted objects are resolved after items and params are added, so the match below
            // searches every row built so far.
            var promotedObjectWithModel = this.GetPromotedObjectWithModel(target, request);

            foreach (var promotedObjectAndModelInfo in promotedObjectWithModel)
            {
                // The row is found by object.Equals on its Value; if no row holds the promoted
                // object, that object is skipped.
                var promotedobject = models.FirstOrDefault(model => object.Equals(model.Value, promotedObjectAndModelInfo.Key));
                if (promotedobject == null)
                {
                    continue;
                }
                // An empty list of inner rows leaves the original row in place, so the object
                // still shows as a single row.
                if (promotedObjectAndModelInfo.Value.Any())
                {
                    models.Remove(promotedobject);
                    models.AddRange(promotedObjectAndModelInfo.Value);
                }
            }
            // OrderBy is a stable sort, so rows with equal SortOrder keep their insertion order:
            // base rows, then items, then params, then promoted-object rows.
            return models.OrderBy(m => m.SortOrder).ToList();
        }

        private IDictionary<object, List<IPropertyModel>> GetPromotedObjectWithModel(
            object target,
            IDataFactoryRequest request)
        {
            var dict = new Dictionary<object, List<IPropertyModel>>();
            // Reads every property of the runtime type, browsable or not, so the attribute is also
            // found on properties the grid hides.
            var declaredProperties = TypeDescriptor.GetProperties(target.GetType());
            foreach (PropertyDescriptor descriptor in declaredProperties)
            {
                var promoteObjectAttribute = descriptor.Attributes.OfType<PromoteObjectAttribute>().FirstOrDefault();
                if (promoteObjectAttribute != null)
                {
                    var promotedobject = descriptor.GetValue(target);
                    var propertyModels = new List<IPropertyModel>();
                    propertyModels.AddRange(this.GetPropertyModels(promotedobject, request));
                    // Dictionary.Add throws if two PromoteObject properties hold equal values,
                    // because the promoted value is the key.
                    dict.Add(promotedobject, propertyModels);
                }
            }

            return dict;
        }

        private bool CategoryInitialExpandedState(ICategoryModel model, IDataFactoryRequest request)
        {
            var modelName = model.Name;
            // Returns true as soon as any data object asks for this category to be expanded.
            // Objects that do not implement IPropertyEditorObject are ignored, and with no request
            // for expansion the category starts collapsed.
            foreach (var dataObject in request.DataObjects)
            {
                if (dataObject is IPropertyEditorObject devicemodel)
                {
                    var expanded = devicemodel.GetIsExpandedDefaultForCategory(modelName);
                    if (expanded)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool PropertyInitialExpandedState(IPropertyModel model)
        {
            if (model is PropertyDescriptorPropertyModel descriptorModel)
            {
                // Only the first IsExpandedAttribute is used; a model not backed by a
                // PropertyDescriptor, or one without the attribute, starts collapsed.
                var attributes = descriptorModel.PropertyDescriptor.Attributes.OfType<IsExpandedAttribute>();
                foreach (var i in attributes)
                {
                    return i.IsExpanded;
                }
            }

            return false;
        }

        /// <summary>
        /// An iterator, so the rows are built only when AddRange enumerates it.
        /// </summary>
        private static IEnumerable<IPropertyModel> GetPromotedItems(object target)
        {
            var propertyDescriptors = TypeDescriptor.GetProperties(target.GetType());
            foreach (PropertyDescriptor propertyDescriptor in propertyDescriptors)
            {
                var promoteItemAttribute = propertyDescriptor
                    .Attributes.OfType<PromoteItemsAttribute>().FirstOrDefault();

                if (promoteItemAttribute != null)
                {
                    // A null property value, or one that is not IEnumerable, produces no rows.
                    var collection = (propertyDescriptor.GetValue(target) as System.Collections.IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();
                    var index = 0;
                    foreach (var item in collection)
                    {
                        // Each element gets its position: for example three elements get indexes
                        // 0, 1 and 2. The model uses the index as its list index, sort offset and
                        // label suffix.
                        var model = new PropertyEditorDynamicPromotedItemPropertyModel
                        (target,
                        propertyDescriptor,
                        index++,
                        promoteItemAttribute.UseExpandableObjectConverter);

                        // An element that implements IPropertyEditorObject sets its own default
                        // expansion; any other element falls back to the IsExpandedAttribute on
                        // the collection property.
                        if (item is IPropertyEditorObject promoteditem)
                        {
                            model.IsExpanded = promoteditem.DefaultIsExpanded;
                        }
                        else
                        {
                            model.IsExpanded = PropertyInitialExpandedState(model);
                        }

                        yield return model;
                    }
                }
            }
        }

        private IEnumerable<IPropertyModel> GetPromotedParams(object target)
        {
            var propertyDescriptors = TypeDescriptor.GetProperties(target.GetType());
            foreach (PropertyDescriptor propertyDescriptor in propertyDescriptors)
            {
                var promoteParamAttribute = propertyDescriptor
                    .Attributes.OfType<PromoteParamsAttribute>().FirstOrDefault();

                if (promoteParamAttribute != null)
                {
                    // The attribute's Order is passed to every promoted parameter and added to
                    // that parameter's own sort order.
                    var sortOrder = promoteParamAttribute.Order;
                    var promotedObject = propertyDescriptor.GetValue(target);
                    // The filter keeps properties marked Browsable(true) and also those with no
                    // BrowsableAttribute, since TypeDescriptor treats a missing attribute as its
                    // default.
                    var promotedBrowseableParams =
                        TypeDescriptor.GetProperties(promotedObject.GetType(), new Attribute[] { new BrowsableAttribute(true) });
                    foreach (PropertyDescriptor pd in promotedBrowseableParams)
                    {
                        // The row targets the promoted object, not the outer target, so edits go
                        // to the promoted object's property.
                        var model = new PropertyEditorDynamicPromotedParamPropertyModel
                        (promotedObject, pd, sortOrder);
                        model.IsExpanded = PropertyInitialExpandedState(model);
                        yield return model;
                    }
                }
            }
        }
    }
}
