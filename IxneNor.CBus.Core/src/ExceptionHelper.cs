/*
 * Flattens an exception and each exception down its InnerException chain into one string,
 * outermost first. For each one it appends the message and, optionally, the stack trace, with no
 * separator. A null exception yields an empty string.
 */
using System;
using System.Linq;
using System.Text;

namespace IxneNor.CBus.Core
{
    public static class ExceptionHelper
    {
        public static string FlattenExceptionMessage(Exception ex, bool includeCallStack = true)
        {
            if (ex == null)
            {
                return string.Empty;
            }

            var builder = new StringBuilder();
            AddExceptionData(ref builder, ex, includeCallStack);

            var innerException = ex;
            // Only the single InnerException chain is followed, so further inner exceptions of an
            // AggregateException are not included.
            while (innerException.InnerException != null)
            {
                innerException = innerException.InnerException;
                AddExceptionData(ref builder, innerException, includeCallStack);
            }

            return builder.ToString();
        }

        private static void AddExceptionData(ref StringBuilder builder, Exception ex, bool includeCallStack)
        {
            builder.Append(ex.Message);

            if (includeCallStack)
            {
                builder.Append(ex.StackTrace);
            }
        }
    }
}
