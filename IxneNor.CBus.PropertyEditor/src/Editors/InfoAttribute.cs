/*
 * Property attribute holding help text, given directly or read at call time from a named static
 * property of a resource type.
 */
using System;
using System.Reflection;

namespace IxneNor.CBus.PropertyEditor.Editors
{
	[AttributeUsage(AttributeTargets.Property)]
    public class InfoAttribute : Attribute
    {
        private Type resource;
        private string propertyname;
        public string Info => info ?? string.Empty;
        private string info = string.Empty;

        public InfoAttribute(string infotext)
        {
            info = infotext;
        }

        public InfoAttribute(Type resource, string propertyname)
        {
            this.resource = resource;
            this.propertyname = propertyname;
        }

        public string GetInfoText()
        {
            // Resource lookup wins when both a type and a non-empty name are set; otherwise the
            // literal text is returned, which is empty for the two-argument form.
            return !(resource != null && !string.IsNullOrEmpty(propertyname))
                ? info
                : resource.GetProperty(propertyname).GetValue(null, null)?.ToString();
        }
    }
}
