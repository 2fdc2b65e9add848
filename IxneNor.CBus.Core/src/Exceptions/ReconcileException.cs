/*
 * Adds no data of its own; each of its three constructors passes message and inner exception
 * straight to Exception.
 */
using System;

namespace IxneNor.CBus.Core.Exceptions
{
    /// <summary>
    /// Exception relates to reconcile process
    /// </summary>
    public class ReconcileException : Exception
    {
        public ReconcileException() : base()
        {
        }

        public ReconcileException(string message) : base(message)
        {
        }

        public ReconcileException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
