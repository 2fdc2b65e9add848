/*
 * Produces a PP END request for a named session and checks the reply. The session name comes from
 * the one-argument constructor or the setter. ToString() formats the line, and CheckResponse
 * records the outcome in the inherited Result, ErrorCode and ErrorMessage.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class PPEndCommand : CGateCommand
    {
        #region Constructors
        public PPEndCommand()
            : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// The name is stored as given. A null or empty name is not rejected here.
        /// </summary>
        public PPEndCommand(string sessionname)
            : base()
        {
            this.Log.Trace("Entered constructor (sessionname)");
            this.SessionName = sessionname;
            this.Log.Trace("Exited constructor (sessionname)");
        }
        #endregion

        #region Interface Properties

        public string SessionName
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
            // Only 200 is success. All other codes are stored as Failure with the server's code
            // and message for the caller.
            switch (errorCode)
            {
                case 200: // Command accepted 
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
                // Session S gives "<base> PP END S\r\n". A session name that was never set leaves
                // the line ending "PP END \r\n".
                return $"{base.ToString()} PP END {SessionName}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }
        #endregion
    }
}
