/*
 * An Exception subclass that adds no members; its three constructors pass an optional message and
 * inner exception straight to Exception.
 */
using System;

namespace IxneNor.CBus.PropertyEditor
{
    public class PropertyEditorException : Exception
    {
        public PropertyEditorException()
        {
        }

        public PropertyEditorException(string message) : base(message)
        {
        }

        public PropertyEditorException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
