/*
 * Produces a NET DELETE request for one numeric network address and interprets the reply. The
 * address is supplied through the one-argument constructor or the NetworkAddress setter.
 * ToString() builds the line to send, and CheckResponse records the outcome in the inherited
 * Result, ErrorCode and ErrorMessage.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class NetDeleteCommand : CGateCommand
    {
        #region Constructors
        public NetDeleteCommand()
            : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// The address is stored without validation.
        /// </summary>
        public NetDeleteCommand(int networkaddress)
            : base()
        {
            this.Log.Trace("Entered constructor");
            this.NetworkAddress = networkaddress;
            this.Log.Trace("Exited constructor");
        }
        #endregion

        #region Interface Properties

        public int NetworkAddress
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
            // Only 200 is treated as success. Any other code gives Failure with the server's code
            // and message attached.
            switch (errorCode)
            {             
                case 200: // Status report that echoes command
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
                // The address is written as an integer. For example, 254 gives "NET DELETE 254",
                // and an address left unset gives "NET DELETE 0".
                return $"{base.ToString()} NET DELETE {NetworkAddress}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion
    }
}
