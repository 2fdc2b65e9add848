/*
 * Formats a NET SYNCNEW request for a network, optionally limited to one unit, and interprets the
 * reply. There is no parameterless constructor, so every instance starts with a network address.
 * ToString() builds the line, and CheckResponse sets Result, ErrorCode and ErrorMessage, except
 * for one code that is ignored.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class NetSyncNewCommand : CGateCommand
    {
        #region Constructors

        /// <summary>
        /// UnitAddress stays null here, so the request names the network only.
        /// </summary>
        public NetSyncNewCommand(string networkaddress)
            : base()
        {
            this.Log.Trace("Entered constructor (networkaddress)");            
            this.NetworkAddress = networkaddress;            
            this.Log.Trace("Exited constructor (networkaddress)");
        }

        public NetSyncNewCommand(string networkaddress, string unitaddress)
           : base()
        {
            this.Log.Trace("Entered constructor (networkaddress) (unitaddress)");
            this.NetworkAddress = networkaddress;
            this.UnitAddress = unitaddress;            
            this.Log.Trace("Exited constructor (networkaddress) (unitaddress)");
        }
        #endregion               

        #region Interface Properties
        
        public string NetworkAddress
        {
            get;
            set;
        }
                
        public string UnitAddress
        {
            get;
            set;
        }
        #endregion

        #region Interface Methods
        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            int errorCode;
            string errorMessage;
            SplitResponse(response, out errorCode, out errorMessage);
            // 303 is Success, 120 changes nothing, and any other code is Failure carrying the
            // reply's code and message.
            switch (errorCode)
            {                
                case 303: // Application data
                    this.Result = CommandResult.Success;                    
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;
                case 120: // Occurs when the command is cancelled before completion
                    // No fields are written, so the command keeps the outcome it had before this
                    // reply arrived.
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
                // Network N with unit U gives "NET SYNCNEW N U\r\n". With no unit, the line is
                // "NET SYNCNEW N \r\n", because the null unit interpolates as empty.
                return $"{base.ToString()} NET SYNCNEW {NetworkAddress} {UnitAddress}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion
    }
}
