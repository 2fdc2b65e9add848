/*
 * Property attribute with one flag, UseExpandableObjectConverter, which is true unless the usage
 * sets it.
 */
using System;

namespace IxneNor.CBus.PropertyEditor.Editors
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PromoteItemsAttribute : Attribute
    {
        public bool UseExpandableObjectConverter
        {
            get;
            set;
        } = true;
    }
}
