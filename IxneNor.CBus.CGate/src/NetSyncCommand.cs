/*
 * Builds a NET SYNC request with an optional fast flag and retry count, and classifies the reply
 * into three outcomes. Values come from the three-argument constructor or the setters. ToString()
 * formats the line, and CheckResponse updates the inherited Result, ErrorCode and ErrorMessage,
 * except for one code that changes nothing.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class NetSyncCommand : CGateCommand
    {
        #region Constructors

        public NetSyncCommand()
            : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Retries is nullable. A null count is left out of the request instead of being written as
        /// 0.
        /// </summary>
        public NetSyncCommand(string networkaddress, bool fast, int? retries)
            : base()
        {
            this.Log.Trace("Entered constructor (networkaddress) (fast) (retries)");
            this.NetworkAddress = networkaddress;
            this.Fast = fast;
            this.Retries = retries;
            this.Log.Trace("Exited constructor (networkaddress) (fast) (retries)");
        }
        #endregion

        #region Interface Properties

        public string NetworkAddress
        {
            get;
            set;
        }

        public bool Fast
        {
            get;
            set;
        }

        public int? Retries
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
            // 200 sets Success, 120 leaves the fields untouched, and any other code sets Failure
            // with the server's code and message.
            switch (errorCode)
            {
                case 200: // Status report that echoes command
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;
                case 120: // Occurs when the command is cancelled before completion
                    // Nothing is assigned here, so Result, ErrorCode and ErrorMessage keep
                    // whatever values they had before this reply.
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
                // Each optional part becomes an empty string when absent, while its separating
                // space remains. Network N with fast set and retries 3 gives "NET SYNC N fast 3".
                // With neither option, the line is "NET SYNC N  " with two trailing spaces.
                string parFast = this.Fast ? "fast" : "";
                string retries = this.Retries?.ToString() ?? "";
                return $"{base.ToString()} NET SYNC {NetworkAddress} {parFast} {retries}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }
        #endregion
    }
}
