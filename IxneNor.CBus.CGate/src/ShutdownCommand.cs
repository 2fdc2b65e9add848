/*
 * Represents the gateway shutdown command. ToString adds SHUTDOWN and a CRLF to the base prefix,
 * and CheckResponse treats only code 600 as success. It logs the split code and text at Debug
 * level and the result at Info level, tagged with CommandId.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Represents a shutdown command
    /// </summary>
    public class ShutdownCommand : CGateCommand
    {
        /// <summary>
        /// Check gateway response
        /// </summary>
        /// <param name="response">Gateway response received</param>
        public override void CheckResponse(string response)
        {
            SplitResponse(response, out var code, out var data);

            Log.Debug($"code = {code}");
            Log.Debug($"data = {data}");

            // Code 200 fails here: for example, code 600 gives Success with ErrorCode -1, but code
            // 200 gives Failure with ErrorCode 200.
            switch (code)
            {
                case 600:
                    Log.Info($"Received success response for command {CommandId} ({code})");
                    Result = CommandResult.Success;
                    ErrorCode = -1;
                    ErrorMessage = string.Empty;
                    break;

                default:
                    Log.Info($"Received failure response for command {CommandId} ({code})");
                    Result = CommandResult.Failure;
                    ErrorCode = code;
                    ErrorMessage = data;
                    break;
            }
        }

        /// <summary>
        /// Returns string representation of commandmsg
        /// </summary>
        public override string ToString()
        {
            // The base prefix is joined to the text directly, with no trace logging.
            return base.ToString() + " SHUTDOWN\r\n";
        }
    }
}
