/*
 * Issues a PORT LIST request with no arguments and sorts the reply into three outcomes. ToString()
 * returns fixed text after the base prefix, and CheckResponse sets the inherited Result, ErrorCode
 * and ErrorMessage.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class PortListCommand : CGateCommand
    {
        #region Constructors
        public PortListCommand()
            : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }      


        #endregion

        #region Interface Methods
        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            int errorCode;
            string errorMessage;
            SplitResponse(response, out errorCode, out errorMessage);
            // 125 is Success. 126 is NoRecordsFound with the error fields cleared, so an empty
            // port list is not treated as an error. Anything else is Failure.
            switch (errorCode)
            {                
                case 125:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;
                case 126:
                    this.Result = CommandResult.NoRecordsFound;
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
                // No properties feed this text, so every instance produces the same line apart
                // from whatever the base prefix contributes.
                return $"{base.ToString()} PORT LIST\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion
    }
}
