using NLog;

using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Represents a stop command
    /// </summary>
    public class StopCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public StopCommand()
        {
            Log.Trace("Entered constructor");

            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Class constructor 2
        /// </summary>
        /// <param name="targetcommandid">Identifier of the command to stop</param>
        public StopCommand(ulong targetcommandid)
        {
            Log.Trace("Entered constructor");

            // With the parameterless constructor this stays 0, and the line reads "... STOP
            // 0\r\n".
            TargetCommandId = targetcommandid;

            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Identifier of the command to stop
        /// </summary>
        public ulong TargetCommandId { get; set; }

        /// <summary>
        /// Check gateway response
        /// </summary>
        /// <param name="response">Gateway response received</param>
        public override void CheckResponse(string response)
        {
            Log.Trace("Entered CheckResponse()");

            // Codes 200 and 207 mean the stop was accepted. Every other code is
            // recorded as a failure with the code and reply text.
            SplitResponse(response, out var code, out var data);

            // Examine Response Code
            switch (code)
            {
                case 200:
                case 207:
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
        /// Returns string representation of stop command
        /// </summary>
        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                // ulong prints as plain decimal, so 42 gives "... STOP 42\r\n".
                return $"{base.ToString()} STOP {TargetCommandId}\r\n";
            }
            finally
            {
                // finally logs the exit after the return value is built, even if building it
                // throws.
                Log.Trace("Exited ToString()");
            }
        }
    }
}
