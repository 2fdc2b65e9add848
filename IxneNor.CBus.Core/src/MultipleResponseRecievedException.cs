/*
 * Signals that more than one response came back for a unit. The single-string constructor treats
 * its argument as the unit address, formats it into the message and keeps it.
 */
using System;

namespace IxneNor.CBus.Core
{
    public class MultipleResponseRecievedException : Exception
    {
        public MultipleResponseRecievedException()
        {
        }

        public MultipleResponseRecievedException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public MultipleResponseRecievedException(string parameterName)
            : base(String.Format("Multiple response recieved for unit at address {0}", parameterName))
        {
            ParameterName = parameterName;
        }

        /// <summary>
        /// Null when either of the other two constructors was used.
        /// </summary>
        public string ParameterName { get; }
    }
}
