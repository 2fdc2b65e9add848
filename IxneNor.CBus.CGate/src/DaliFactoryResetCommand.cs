using NLog;

using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Dali Factory Reset
    /// </summary>
    public class DaliFactoryResetCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliFactoryResetCommand()
        {
            Log.Trace("Entered DaliFactoryResetCommand constructor");

            Log.Trace("Exited DaliFactoryResetCommand constructor");
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliFactoryResetCommand(string address, int line, int shortaddress)
        {
            Log.Trace("Entered DaliFactoryResetCommand constructor (address, line, shortaddress)");

            Address = address;
            Line = line;
            // ShortAddress is an int passed through without a range check.
            ShortAddress = shortaddress;

            Log.Trace("Exited DaliFactoryResetCommand constructor (address, line, shortaddress)");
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
        /// The short address of the device to be reset.
        /// </summary>
        public int ShortAddress { get; set; }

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
        /// Returns string representation of command
        /// </summary>
        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                return $"{base.ToString()} DALI FACTORY_RESET {Address} {Line} {ShortAddress}\r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
