/*
 * Builds the gateway text that lists DALI gateways for a named project, and turns the reply into a
 * result. The constructor stores the project name, and ToString puts it after the keywords with a
 * trailing space and a CRLF. CheckResponse takes the code and text that SplitResponse gets from
 * the reply. It then sets Result, ErrorCode and ErrorMessage together, and only code 200 counts as
 * success.
 */
using NLog;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Gateway dali command
    /// </summary>
    public class DaliGatewayListCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliGatewayListCommand(string projectName)
        {
            Log.Trace("Entered DaliGatewayListCommand constructor");

            // ProjectName is stored as given, with no check for null or empty.
            ProjectName = projectName;

            Log.Trace("Exited DaliGatewayListCommand constructor");
        }

        /// <summary>
        /// Project name
        /// </summary>
        public string ProjectName { get; set; }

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
                // Success gives ErrorCode -1 and an empty message.
                case 200:
                    Result = CommandResult.Success;
                    ErrorCode = -1;
                    ErrorMessage = string.Empty;
                    break;

                // Any code other than 200 fails: for example, code 404 gives Failure, ErrorCode
                // 404 and the reply text as the message.
                default:
                    Result = CommandResult.Failure;
                    ErrorCode = code;
                    ErrorMessage = data;
                    break;
            }

            Log.Trace("Exited CheckResponse()");
        }

        /// <summary>
        /// Returns string representation of DaliGatewayListCommand
        /// </summary>
        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                // A null ProjectName is written as an empty string, so the command still ends with
                // two spaces before the CRLF.
                return $"{base.ToString()} DALI GATEWAY LIST {ProjectName} \r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
