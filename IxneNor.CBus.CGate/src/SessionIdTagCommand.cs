/*
 * Builds the gateway text that sets a session ID tag, and turns the reply into a result. ToString
 * puts Tag after the keywords with a CRLF at the end. CheckResponse takes the code and text that
 * SplitResponse gets from the reply. It then sets Result, ErrorCode and ErrorMessage together, and
 * only code 200 counts as success.
 */
using NLog;

using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Session id tag gateway command
    /// </summary>
    public class SessionIdTagCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public SessionIdTagCommand()
        {
            Log.Trace("Entered constructor");

            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public SessionIdTagCommand(string tag)
        {
            // This constructor only sets Tag and writes no trace lines, unlike the constructor
            // with no parameters.
            Tag = tag;
        }

        /// <summary>
        /// Command tag
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Check gateway response
        /// </summary>
        /// <param name="response">Gateway response received</param>
        public override void CheckResponse(string response)
        {
            Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out var code, out var data);

            // Code 200 gives Success, ErrorCode -1 and an empty message. Every other code, for
            // example 400, gives Failure, ErrorCode 400 and the reply text as the message.
            switch (code)
            {
                case 200:
                    Result = CommandResult.Success;
                    ErrorCode = -1;
                    ErrorMessage = string.Empty;
                    break;

                default:
                    Result = CommandResult.Failure;
                    ErrorCode = code;
                    ErrorMessage = data;
                    break;
            }

            Log.Trace("Exited CheckResponse()");
        }

        /// <summary>
        /// Returns string representation of SessionId
        /// </summary>
        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                // If Tag is null, the command ends in TAG and a space before the CRLF.
                return $"{base.ToString()} SESSION_ID TAG {Tag}\r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
