/*
 * Reports that an object's value could not be found. The single-string constructor builds the
 * message around the object name and stores that name.
 */
using System;

namespace IxneNor.CBus.Core
{
    public class ObjectValueNotFoundException : Exception
    {
        public ObjectValueNotFoundException()
        {
        }

        public ObjectValueNotFoundException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public ObjectValueNotFoundException(string parameterName)
            : base(String.Format("Value of object [{0}] not found", parameterName))
        {
            ParameterName = parameterName;
        }

        /// <summary>
        /// Only the single-string constructor sets this; otherwise it is null.
        /// </summary>
        public string ParameterName { get; }
    }
}
