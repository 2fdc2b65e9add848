/*
 * Builds the gateway text that asks for the DALI catalog list, and turns the gateway's reply into
 * a result. ToString adds the keyword text and a CRLF to the base class prefix. CheckResponse
 * takes the numeric code and the text that SplitResponse gets from the reply, then sets Result,
 * ErrorCode and ErrorMessage together. Only code 200 counts as success.
 */
using NLog;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Gateway DALI command
    /// </summary>
    public class DaliCatalogListCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliCatalogListCommand()
        {
            Log.Trace("Entered DaliCatalogListCommand constructor");

            Log.Trace("Exited DaliCatalogListCommand constructor");
        }

        /// <summary>
        /// Check gateway response
        /// </summary>
        /// <param name="response">Gateway response received</param>
        public override void CheckResponse(string response)
        {
            Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out var code, out var data);

            // Examine Response Code
            switch (code)
            {
                // Success is marked by ErrorCode -1 and an empty message, so no values from an
                // earlier failed reply remain.
                case 200:
                    Result = CommandResult.Success;
                    ErrorCode = -1;
                    ErrorMessage = string.Empty;
                    break;

                // Any other code fails and is kept as it is: for example, a reply with code 401
                // gives Failure, ErrorCode 401 and the reply text as the message.
                default:
                    Result = CommandResult.Failure;
                    ErrorCode = code;
                    ErrorMessage = data;
                    break;
            }

            Log.Trace("Exited CheckResponse()");
        }

        /// <summary>
        /// Returns string representation of command
        /// </summary>
        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                // The base prefix comes first, and the CRLF ends the command line.
                return $"{base.ToString()} DALI CATALOG LIST\r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
