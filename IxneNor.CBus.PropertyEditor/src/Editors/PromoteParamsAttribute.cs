using System;

namespace IxneNor.CBus.PropertyEditor.Editors
{
    /// <summary>
    /// This applies to properties only. Order stays 0 when it is not set.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PromoteParamsAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the initial display order of the CategoryEditor relative to other CategoryEditors.
        /// </summary>
        /// <value>The initial display order of the CategoryEditor relative to other CategoryEditors.</value>
        public int Order
        {
            get;
            set;
        } = 0;
    }
}
