using NLog;

using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Dali Gateway Save To Nvm
    /// </summary>
    public class DaliGatewaySaveToNvmCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliGatewaySaveToNvmCommand()
        {
            Log.Trace("Entered DaliGatewaySaveToNvmCommand constructor");

            Log.Trace("Exited DaliGatewaySaveToNvmCommand constructor");
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliGatewaySaveToNvmCommand(string address, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC)
        {
            Log.Trace("Entered DaliGatewaySaveToNvmCommand constructor (address)");

            Address = address;
            // Mode defaults to EXEC, so any other mode must be passed explicitly.
            Mode = mode;

            Log.Trace("Exited DaliGatewaySaveToNvmCommand constructor (address)");
        }

        /// <summary>
        /// Address of the gateway.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Execution mode.
        /// </summary>
        public DaliConstants.DaliExecMode Mode { get; set; }

        /// <summary>
        /// Check gateway response
        /// </summary>
        /// <param name="response">Gateway response received</param>
        public override void CheckResponse(string response)
        {
            Log.Trace("Entered CheckResponse()");

            // The shared DALI helper decides the outcome. Only 320 and codes of 400 and up change
            // Result; other codes keep the earlier state.
            SplitResponse(response, out var code, out var data);

            this.CheckDefaultResponse(code, data);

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
                var mode = Mode.ToString() ?? string.Empty;

                // Mode is written by its enum name and comes before Address, the reverse of the
                // address-first order used by the per-device commands. A space precedes \r\n.
                return $"{base.ToString()} DALI GATEWAY SAVE_TO_NVM {mode} {Address} \r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
