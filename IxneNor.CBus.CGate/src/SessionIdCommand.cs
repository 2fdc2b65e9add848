/*
 * Represents the argument-free SESSION_ID request, whose text is the base prefix followed by
 * SESSION_ID and CRLF. CheckResponse accepts only code 300 as Success. Every other code, including
 * the 500 that SessionIdAllCommand treats as no records, becomes Failure with the reported code
 * and message.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class SessionIdCommand : CGateCommand
    {
        #region Constructors
        public SessionIdCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        #endregion Constructors

        #region Override Methods

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out int errorNumber, out string errorMessage);

            switch (errorNumber)
            {
                // Success clears the error fields by setting ErrorCode to -1 and ErrorMessage to
                // empty.
                case 300:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;

                default:
                    this.Result = CommandResult.Failure;
                    this.ErrorCode = errorNumber;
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
                return $"{base.ToString()} SESSION_ID\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
