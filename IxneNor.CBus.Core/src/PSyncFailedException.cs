/*
 * Exception whose parameterless constructor uses the localized Common.PsyncFailureMessage text
 * instead of a caller message.
 */
using IxneNor.CBus.Language;
using System;

namespace IxneNor.CBus.Core
{
    public class PSyncFailedException : Exception
    {
        public PSyncFailedException() : base(Common.PsyncFailureMessage)
        {
        }

        public PSyncFailedException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
