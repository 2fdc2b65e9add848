/*
 * Builds the DBCREATENET request line and reads the server's reply to it. A caller sets Address,
 * NetworkName, Networktype and InterfaceAddress, either through the four-argument constructor or
 * through the setters. The caller then sends the ToString() text and passes the reply line to
 * CheckResponse. CheckResponse records the outcome in the inherited Result, ErrorCode and
 * ErrorMessage.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class DBCreateNetCommand : CGateCommand
    {
        public DBCreateNetCommand() : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Stores the four values exactly as given, with no validation. After the parameterless
        /// constructor, Address is 0 and the strings are null until something sets them.
        /// </summary>
        public DBCreateNetCommand(int address, string networkname, string networktype, string interfaceaddress)
                : base()
        {
            this.Log.Trace("Entered constructor (address,networkname,networktype,interfaceaddress");
            this.Address = address;
            this.NetworkName = networkname;
            this.Networktype = networktype;
            this.InterfaceAddress = interfaceaddress;
            this.Log.Trace("Exited constructor (address,networkname,networktype,interfaceaddress");
        }

        public int Address { get; set; }

        public string NetworkName { get; set; }

        public string Networktype { get; set; }

        public string InterfaceAddress { get; set; }

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            int errorCode;
            string errorMessage;
            SplitResponse(response, out errorCode, out errorMessage);
            // Only 301 counts as success. Any other code becomes Failure, and the server's code
            // and text are kept for the caller.
            switch (errorCode)
            {
                case 301:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;
                default:
                    this.Result = CommandResult.Failure;
                    this.ErrorCode = errorCode;
                    this.ErrorMessage = errorMessage;
                    break;
            }
            this.Log.Trace("Exited CheckResponse()");
        }

        public override string ToString()
        {
            this.Log.Trace("Entered ToString()");            
            try
            {
                // Only the network name is quoted, so a name containing spaces stays one argument.
                // For example, Home Net becomes "Home Net". The other three fields are written
                // unquoted.
                string formattedName = EscapeName(NetworkName);
                return $"{base.ToString()} DBCREATENET {Address} {formattedName} {Networktype} {InterfaceAddress}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        private string EscapeName(string name)
        {
            var formattedName = name;
            // Adds a double quote on each side and leaves the contents unchanged. A null name
            // gives two quotes with nothing between them, because string concatenation treats null
            // as empty.
            return "\"" + formattedName + "\"";
        }
    }
}
