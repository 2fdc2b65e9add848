/*
 * Exception that carries only a message and can be caught by its type.
 */
using System;
using System.Collections.Generic;

namespace IxneNor.CBus.Services.Interfaces.Queue
{
    public class NetworkJobException : Exception
    {
        public NetworkJobException(string message) : base(message)
        {
        }
    }
}
