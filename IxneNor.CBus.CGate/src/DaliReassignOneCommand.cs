using NLog;

using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Dali Reassign One
    /// </summary>
    public class DaliReassignOneCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliReassignOneCommand()
        {
            Log.Trace("Entered DaliReassignOneCommand constructor");

            Log.Trace("Exited DaliReassignOneCommand constructor");
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliReassignOneCommand(string address, int line, int existingshortaddress, int newShortAddress)
        {
            Log.Trace("Entered DaliReassignOneCommand constructor (address, line, existingshortaddress, newShortAddress)");

            Address = address;
            Line = line;
            ExistingShortAddress = existingshortaddress;
            // The existing and new short addresses are both plain ints, passed through without
            // range or equality checks.
            NewShortAddress = newShortAddress;

            Log.Trace("Exited DaliReassignOneCommand constructor (address, line, existingshortaddress, newShortAddress)");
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
        /// The existing short address of the device.
        /// </summary>
        public int ExistingShortAddress { get; set; }

        /// <summary>
        /// The new short address for the device.
        /// </summary>
        public int NewShortAddress { get; set; }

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
                return $"{base.ToString()} DALI REASSIGN_ONE {Address} {Line} {ExistingShortAddress} {NewShortAddress}\r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
