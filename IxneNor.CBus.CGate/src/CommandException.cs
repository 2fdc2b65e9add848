/*
 * An exception for command failures that can carry the numeric code and message text the server
 * returned, alongside the usual message and inner-exception constructors.
 */
using System;

namespace IxneNor.CBus.CGate.CommandApi
{
    public class CommandException : Exception
    {
        public CommandException()
        {
        }

        public CommandException(string message)
            : base(message)
        {
        }

        public CommandException(string message, Exception inner)
            : base(message, inner)
        {
        }

        public CommandException(string message, int servercode, string servermessage)
            : base(message)
        {
            ServerCode = servercode;
            ServerMessage = servermessage;
        }

        /// <summary>
        /// Stays 0 unless the four-argument constructor or the setter assigns it.
        /// </summary>
        public int ServerCode { get; set; }

        public string ServerMessage { get; set; }
    }
}
