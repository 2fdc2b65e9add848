using NLog;

using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Dali Conflicting
    /// </summary>
    public class DaliConflictingCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliConflictingCommand()
        {
            Log.Trace("Entered DaliConflictingCommand constructor");

            Log.Trace("Exited DaliConflictingCommand constructor");
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliConflictingCommand(string address, int line)
        {
            Log.Trace("Entered DaliConflictingCommand constructor (address, line)");

            Address = address;
            // Line is a plain int and goes onto the line unchecked.
            Line = line;

            Log.Trace("Exited DaliConflictingCommand constructor (address, line)");
        }

        /// <summary>
        /// Address of the device on the network to have it's settings extracted.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Physical line the device is attached to.
        /// </summary>
        public int Line { get; set; }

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
                return $"{base.ToString()} DALI CONFLICTING {Address} {Line}\r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
