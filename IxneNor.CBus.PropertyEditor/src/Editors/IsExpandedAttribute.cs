/*
 * Property attribute storing one read-only flag, true when applied without arguments, since the
 * setter is private.
 */
using System;

namespace IxneNor.CBus.PropertyEditor.Editors
{
    [AttributeUsage(AttributeTargets.Property)]
    internal class IsExpandedAttribute : Attribute
    {
        public IsExpandedAttribute(bool isexpanded = true)
        {
            IsExpanded = isexpanded;
        }
        public bool IsExpanded
        {
            get;
            private set;
        }
    }
}
