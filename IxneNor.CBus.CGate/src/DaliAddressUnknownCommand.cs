using NLog;

using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Dali Address Unknown.
    /// </summary>
    public class DaliAddressUnknownCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliAddressUnknownCommand()
        {
            Log.Trace("Entered DaliAddressUnknownCommand constructor");

            Log.Trace("Exited DaliAddressUnknownCommand constructor");
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliAddressUnknownCommand(string address, int line)
        {
            Log.Trace("Entered DaliAddressUnknownCommand constructor (address, line)");

            Address = address;
            // Line is a plain int, so no range check is made before it is sent.
            Line = line;

            Log.Trace("Exited DaliAddressUnknownCommand constructor (address, line)");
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

            // Result changes only for code 320 or for codes of 400 and up. Any other code leaves
            // Result, ErrorCode and ErrorMessage as they were.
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
                return $"{base.ToString()} DALI ADDRESS_UNKNOWN {Address} {Line}\r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
