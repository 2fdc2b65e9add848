/*
 * Builds the fixed PP GET_UNIT_CATALOG request line and sorts the server's reply into Result,
 * ErrorCode and ErrorMessage. The request takes no arguments, so instances hold no state of their
 * own beyond what the CGateCommand base provides.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Sends PP GET_UNIT_CATALOG, which takes no arguments.
    /// </summary>
    public class GetUnitCatalogCommand : CGateCommand
    {
        /// <summary>
        /// There is nothing to configure, so this constructor only traces its entry and exit.
        /// </summary>
        public GetUnitCatalogCommand() : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Replies 343, 347 and 344 all count as success. 344 reports an empty catalog, yet it sets
        /// Success here rather than NoRecordsFound.
        /// </summary>
        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            int errorCode;
            string errorMessage;
            // SplitResponse yields the numeric reply code and its message text, and only the code
            // chooses the branch below.
            SplitResponse(response, out errorCode, out errorMessage);
            switch (errorCode)
            {
                case 343:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;
                case 347:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;
                case 344: // No units found in unit catalog.
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;
                // Every other code, such as 200, is a failure here, and the server's code and
                // message are kept unchanged for the caller.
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
                // Apart from the base prefix, this line has no variable part.
                return $"{base.ToString()} PP GET_UNIT_CATALOG\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }
    }
}
