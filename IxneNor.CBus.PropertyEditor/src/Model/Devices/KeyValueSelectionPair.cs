/*
 * Generic selection item that pairs a value with display text, plus a disable flag and a tooltip
 * for combobox items. Equality, hashing and == use only the value and the text. The subclasses fix
 * the value type to int, sbyte, string or bool.
 */
using System;
using System.Collections.Generic;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
   public abstract class BaseKeyValueSelectionPair<TValue> : IEquatable<BaseKeyValueSelectionPair<TValue>>
       where TValue: IEquatable<TValue>
   {
      public TValue SelectedValue { get; set; }

      public string DisplayValue { get; set; }

      /// <summary>
      /// Disables combobox item.
      /// </summary>
      public bool IsDisabled { get; set; }

      /// <summary>
      /// Tooltip content for this item.
      /// </summary>
      public object Tooltip { get; set; }

      public override bool Equals(object obj)
      {
         return this.Equals(obj as BaseKeyValueSelectionPair<TValue>);
      }

      #region IEquatable

      public bool Equals(BaseKeyValueSelectionPair<TValue> other)
      {
         if (other == null)
            return false;

         if (object.ReferenceEquals(this, other))
            return true;

         // Object.Equals handles a null string SelectedValue on either side. IsDisabled and
         // Tooltip are ignored.
         return Object.Equals(SelectedValue, other.SelectedValue)
                && this.DisplayValue == other.DisplayValue;
      }

      #endregion

      public override int GetHashCode()
      {
         return HashCode.Combine(SelectedValue, DisplayValue);
      }

      public static bool operator ==(BaseKeyValueSelectionPair<TValue> left,
          BaseKeyValueSelectionPair<TValue> right)
      {
          return EqualityComparer<BaseKeyValueSelectionPair<TValue>>.Default.Equals(left, right);
      }

      public static bool operator !=(BaseKeyValueSelectionPair<TValue> left,
          BaseKeyValueSelectionPair<TValue> right)
      {
          return !(left == right);
      }
   }

   public class KeyValueSelectionPair : BaseKeyValueSelectionPair<int>
   {
   }

   public class SbyteKeyValueSelectionPair : BaseKeyValueSelectionPair<sbyte>
   {
   }

   /// <summary>
   /// IsChecked is not part of equality. Because Equals only casts to the int base type, a
   /// KeyValueSelectionPairWithBooleanCheck and a KeyValueSelectionPair with the same value and
   /// text compare equal.
   /// </summary>
   public class KeyValueSelectionPairWithBooleanCheck : BaseKeyValueSelectionPair<int>
   {
      public bool IsChecked { get; set; }
    
   }

   public class StringKeyValueSelectionPair : BaseKeyValueSelectionPair<string>
   {
   }

   public class BoolKeyValueSelectionPair : BaseKeyValueSelectionPair<bool>
   {
   }
}
