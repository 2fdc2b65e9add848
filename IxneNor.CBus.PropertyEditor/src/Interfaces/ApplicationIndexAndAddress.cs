using System;

namespace IxneNor.CBus.PropertyEditor.Interfaces
{
    /// <summary>
    /// Represents an Application Address and Index.
    /// </summary>
    public class ApplicationIndexAndAddress
    {
        /// <summary>
        /// Gets or sets the index of the Application.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the native address of the Application.
        /// </summary>
        public int Address { get; set; }

        /// <summary>
        /// Gets or sets the friendly decorated name of the Application.
        /// </summary>
        public string Name { get; set; }
    }
}
