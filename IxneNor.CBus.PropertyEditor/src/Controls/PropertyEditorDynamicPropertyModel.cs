using System.ComponentModel;
using System.Reflection;
using ActiproSoftware.Windows.Controls.Grids.PropertyData;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using IxneNor.CBus.PropertyEditor.Editors;

namespace IxneNor.CBus.PropertyEditor.Controls;

/// <summary>
/// Dynamic properties for <see cref="PropertyEditor"/>.
/// </summary>
public class PropertyEditorDynamicPropertyModel : PropertyDescriptorPropertyModel
{
    /// <summary>Cached IsEnabled value.</summary>
    protected bool? isEnabled = null;

    /// <summary>Cached IsVisible value.</summary>
    protected bool? isVisible = null;

    /// <summary>Be sure to prevent re-entrancy when updating.</summary>
    protected bool isUpdating = false;

    /// <summary>
    /// Initializes a new instance of <see cref="PropertyEditorDynamicPropertyModel"/>.
    /// </summary>
    /// <param name="target">The target object that exposes the property described by <paramref name="propertydescriptor"/>.</param>
    /// <param name="propertydescriptor">A <see cref="PropertyDescriptor"/> that describes the property this instance represents.</param>
    public PropertyEditorDynamicPropertyModel(object target, PropertyDescriptor propertydescriptor)
        : base(target, propertydescriptor)
    {
    }

    /// <summary>
    /// The cache is cleared before notifying, so a listener that reads IsEnabled in response asks
    /// the target again instead of getting the old value.
    /// </summary>
    private void InvalidateIsEnabled()
    {
        // Clear cache
        this.isEnabled = null;

        // Notify
        base.NotifyPropertyChanged("IsEnabled");
    }

    /// <summary>
    /// Read-only state is not cached, so raising both names is enough for the next read to ask the
    /// target again.
    /// </summary>
    private void InvalidateIsReadOnly()
    {
        base.NotifyPropertyChanged("IsValueReadOnly");
        base.NotifyPropertyChanged("IsReadOnly");
    }

    private void InvalidateIsVisible()
    {
        // Clear cache
        this.isVisible = null;

        // Notify
        base.NotifyPropertyChanged("IsVisible");
    }

    private void InvalidateStandardValues()
    {
        base.NotifyPropertyChanged("StandardValues");
        base.NotifyPropertyChanged("StandardValuesAsStrings");
    }

    /// <summary>
    /// Raises the <see cref="ManagedPropertyModel.PropertyChanged"/> event.
    /// </summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        // The base event is raised first. Notifications raised by the invalidations below re-enter
        // here while isUpdating is set and are passed on without further handling.
        base.OnPropertyChanged(e);

        if (isUpdating == false)
        {
            // Handle PropertyChanged
            if (e.PropertyName == "ValueAsString")
            {
                try
                {
                    // While this is set, ValueCore drops every incoming value, so an editor
                    // reacting to the refreshed flags or list cannot write back into the target.
                    isUpdating = true;

                    // If value changes, invalidate properties that might change when object values change
                    InvalidateIsReadOnly();
                    InvalidateIsVisible();
                    InvalidateIsEnabled();

                    // If value changes, invalidate properties that might change when object values change
                    if (this.Target is IPropertyEditorObject propertyEditorObject && propertyEditorObject.GetPropertyHasStandardValues(this.Name))
                    {
                        // Only a property that reports standard values has its list re-read.
                        InvalidateStandardValues();
                    }
                }
                finally
                {
                    // Reset in finally: if a target getter throws, a stuck flag would make every
                    // later value change and write be ignored.
                    isUpdating = false;
                }
            }
        }
    }

    /// <summary>
    /// Cycling to the next standard value is not supported.
    /// </summary>
    /// <returns>
    /// Always <c>false</c>.
    /// </returns>
    public override bool CycleToNextStandardValue()
    {
        return false;
    }

    /// <inheritdoc />
    protected override bool HasStandardValuesCore
    {
        get
        {
            // Handle IPropertyEditorObject
            if (this.Target is IPropertyEditorObject propertyEditorObject && propertyEditorObject.GetPropertyHasStandardValues(this.Name))
            {
                return true;
            }

            // Handle standard behavior
            return base.HasStandardValuesCore;
        }
    }

    /// <summary>
    /// Gets whether the property is enabled.
    /// </summary>
    public bool IsEnabled
    {
        get
        {
            // Cached until this property's own value changes. A change to another property of the
            // same target does not clear it.
            if (isEnabled == null)
            {
                if (this.Target is IPropertyEditorObject propertyEditorObject)
                {
                    isEnabled = propertyEditorObject.GetPropertyEnabled(this.Name);
                }
                else
                {
                    // Targets that are not IPropertyEditorObject are always enabled and visible.
                    isEnabled = true;
                }
            }

            return isEnabled.Value;
        }
    }

    /// <inheritdoc />
    protected override bool IsLimitedToStandardValuesCore
    {
        get
        {
            // Handle IPropertyEditorObject
            if (this.Target is IPropertyEditorObject propertyEditorObject && propertyEditorObject.GetPropertyHasStandardValues(this.Name))
            {
                // Same condition as HasStandardValuesCore, so a list supplied by the target never
                // accepts free text.
                return true;
            }

            // Handle standard behavior
            return base.IsLimitedToStandardValuesCore;
        }
    }

    /// <inheritdoc />
    protected override bool IsValueReadOnlyCore
    {
        get
        {
            // Handle boolean returned from IPropertyEditorObject
            if (this.Target is IPropertyEditorObject propertyEditorObject)
            {
                // Not cached: the target is asked on every read.
                return propertyEditorObject.GetPropertyReadOnly(this.Name);
            }

            // Handle standard behavior
            return base.IsValueReadOnlyCore;
        }
    }

    /// <summary>
    /// Gets whether the property is visible.
    /// </summary>
    public bool IsVisible
    {
        get
        {
            if (isVisible == null)
            {
                if (this.Target is IPropertyEditorObject propertyEditorObject)
                {
                    isVisible = propertyEditorObject.GetPropertyVisibility(this.Name);
                }
                else
                {
                    isVisible = true;
                }
            }

            return isVisible.Value;
        }
    }

    /// <summary>
    /// Gets the list of values that are considered standard values for the value.
    /// </summary>
    protected override System.Collections.IEnumerable? StandardValuesCore
    {
        get
        {
            // Handle built-in StandardValuesEditor
            if (this.Target is IPropertyEditorObject propertyEditorObject)
            {
                var standardValues = propertyEditorObject.GetStandardValuesForProperty(this.Name);
                // Null falls back to the base list. An empty but non-null list is returned as it
                // is.
                if (standardValues != null)
                {
                    return standardValues;
                }
            }

            // Handle standard behavior
            return base.StandardValuesCore;
        }
    }

    /// <summary>
    /// Specifies the value.
    /// </summary>
    protected override object? ValueCore
    {
        get => base.ValueCore;
        set
        {
            // Null is never written, so a value cannot be cleared to null from the grid.
            if (isUpdating == false && value != null)
            {
                base.ValueCore = value;
            }
        }
    }

    /// <summary>
    /// Determines whether the property expander shows or not.
    /// </summary>
    public static bool IsExpandable => true;

    /// <summary>
    /// Gets the text for info attribute
    /// </summary>
    public string InfoText
    {
        get
        {
            // Looks up a public property with this name on the target's runtime type. Returns the
            // first InfoAttribute's text, or an empty string when there is no target, property or
            // attribute.
            var eventInfo = Target?.GetType()?.GetProperty(Name);
            if (eventInfo is PropertyInfo)
            {
                Attribute[]? attrs = Attribute.GetCustomAttributes(eventInfo);
                if (attrs != null)
                {
                    foreach (Attribute attr in attrs)
                    {
                        if (attr is InfoAttribute info)
                        {
                            return info.GetInfoText();
                        }
                    }
                }
            }

            return string.Empty;
        }
    }
}
