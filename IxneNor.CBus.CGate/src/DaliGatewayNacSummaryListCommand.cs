using NLog;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Gateway dali command
    /// </summary>
    public class DaliGatewayNacSummaryListCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliGatewayNacSummaryListCommand(int networkAddress, string projectName)
        {
            Log.Trace("Entered DaliGatewayNacSummaryListCommand constructor");

            // NetworkAddress is an int here, unlike the string addresses of the per-device DALI
            // commands, and is written as its decimal value.
            NetworkAddress = networkAddress;
            ProjectName = projectName;

            Log.Trace("Exited DaliGatewayNacSummaryListCommand constructor");
        }

        /// <summary>
        /// Address of the device on the network to have it's settings extracted.
        /// </summary>
        public int NetworkAddress { get; set; }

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

            // This uses a plain 200 check, not the shared DALI helper, so 320 replies count as
            // failures here.
            SplitResponse(response, out var code, out var data);

            // Examine Response Code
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
        /// Returns string representation of command
        /// </summary>
        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                // NetworkAddress 254 with ProjectName "P" gives "... DALI GATEWAY NAC_SUMMARY_LIST
                // 254 P \r\n". A null ProjectName leaves two spaces before \r\n.
                return $"{base.ToString()} DALI GATEWAY NAC_SUMMARY_LIST {NetworkAddress} {ProjectName} \r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
