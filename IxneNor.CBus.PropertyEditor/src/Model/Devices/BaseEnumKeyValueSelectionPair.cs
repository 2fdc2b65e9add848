/*
 * Gives enum-valued selection items (an enum value plus its display text) value equality, so two
 * separately built items with the same value and text compare, hash and match with == as one. The
 * subclasses only fix the enum type, and one of them adds a disable flag for combobox items.
 */
using System;
using System.Collections.Generic;
using IxneNor.CBus.Core;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public abstract class BaseEnumKeyValueSelectionPair<TValue> : IEquatable<BaseEnumKeyValueSelectionPair<TValue>>
    where TValue : struct, System.Enum
    {
        public TValue SelectedValue { get; set; }

        public string DisplayValue { get; set; }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as BaseEnumKeyValueSelectionPair<TValue>);
        }

        #region IEquatable

        public bool Equals(BaseEnumKeyValueSelectionPair<TValue> other)
        {
            // This == is the overloaded operator. The default comparer it calls rejects a null
            // argument before calling back into Equals, so there is no recursion.
            if (other == null)
                return false;

            if (object.ReferenceEquals(this, other))
                return true;

            // IsDisabled on the subclass plays no part, so two items that differ only in that flag
            // are equal.
            return Object.Equals(SelectedValue, other.SelectedValue)
                   && this.DisplayValue == other.DisplayValue;
        }

        #endregion

        public override int GetHashCode()
        {
            // Built from the same two members that Equals compares. Keep them unchanged while an
            // item sits in a hashed collection, or lookups will miss it.
            return HashCode.Combine(SelectedValue, DisplayValue);
        }

        public static bool operator ==(BaseEnumKeyValueSelectionPair<TValue> left,
            BaseEnumKeyValueSelectionPair<TValue> right)
        {
            return EqualityComparer<BaseEnumKeyValueSelectionPair<TValue>>.Default.Equals(left, right);
        }

        public static bool operator !=(BaseEnumKeyValueSelectionPair<TValue> left,
            BaseEnumKeyValueSelectionPair<TValue> right)
        {
            return !(left == right);
        }
    }

    public class NccKeyInputWidgetTypeKeyValueSelectionPair : BaseEnumKeyValueSelectionPair<NccKeyInputWidgetType>
    {
        /// <summary>
        /// Disables combobox item.
        /// </summary>
        public bool IsDisabled { get; set; }
    }

    public class NccKeyInputWidgetFunctionKeyValueSelectionPair : BaseEnumKeyValueSelectionPair<NccKeyInputWidgetCustomFunctionType>
    {
    }

    public class NccKeyInputWidgetMicroFunctionTypeKeyValueSelectionPair : BaseEnumKeyValueSelectionPair<NccKeyInputWidgetMicroFunctionType>
    {
    }

    public class NccKeyInputSequenceItemTypeKeyValueSelectionPair : BaseEnumKeyValueSelectionPair<NccKeyInputSequenceItemType>
    {
    }
}
