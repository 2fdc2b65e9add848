using NLog;

using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Dali Known
    /// </summary>
    public class DaliKnownCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliKnownCommand()
        {
            Log.Trace("Entered DaliKnownCommand constructor");

            Log.Trace("Exited DaliKnownCommand constructor");
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliKnownCommand(string address, DaliConstants.DaliLine line, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC)
        {
            Log.Trace("Entered DaliKnownCommand constructor (address, line)");

            Address = address;
            Line = line;
            // Line is a DaliLine enum here rather than an int. Mode defaults to EXEC.
            Mode = mode;

            Log.Trace("Exited DaliKnownCommand constructor (address, line)");
        }

        /// <summary>
        /// Execution mode
        /// </summary>
        public DaliConstants.DaliExecMode Mode { get; set; }

        /// <summary>
        /// Address of the device on the network to have it's settings extracted.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Physical line the device is attached to.
        /// </summary>
        public DaliConstants.DaliLine Line { get; set; }

        /// <summary>
        /// Check gateway response
        /// </summary>
        /// <param name="response">Gateway response received</param>
        public override void CheckResponse(string response)
        {
            Log.Trace("Entered CheckResponse()");

            // The shared DALI helper decides the outcome. Only 320 and codes of 400 and up change
            // Result; other codes leave the earlier state in place.
            SplitResponse(response, out var code, out var data);

            this.CheckDefaultResponse(code, data);

            Log.Trace("Exited CheckResponse()");
        }

        /// <summary>
        /// Returns string representation of DaliKnown
        /// </summary>
        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                var mode = Mode.ToString() ?? string.Empty;

                // Mode comes first as its enum name, then Address, then Line cast to its numeric
                // enum value, as in "... DALI KNOWN <mode> a <n>\r\n".
                return $"{base.ToString()} DALI KNOWN {mode} {Address} {(int)Line}\r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
