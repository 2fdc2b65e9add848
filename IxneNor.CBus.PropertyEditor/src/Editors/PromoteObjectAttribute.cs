/*
 * Property attribute exposing one settable flag, UseExpandableObjectConverter, that defaults to
 * true when not given in the usage.
 */
using System;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;

namespace IxneNor.CBus.PropertyEditor.Editors
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PromoteObjectAttribute : Attribute
    {
        public bool UseExpandableObjectConverter
        {
            get;
            set;
        } = true;
    }
}
