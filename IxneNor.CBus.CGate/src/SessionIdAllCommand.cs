/*
 * Represents the argument-free SESSION_ID ALL request. ToString emits it after the base prefix.
 * CheckResponse maps code 300 to Success and 500 to NoRecordsFound, both with ErrorCode -1 and an
 * empty message, while any other code becomes Failure with the code and message from
 * SplitResponse.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class SessionIdAllCommand : CGateCommand
    {
        #region Constructors
        public SessionIdAllCommand() : base()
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
                case 300:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;

                // Code 500 is kept out of the failure path here, so it never fills ErrorCode or
                // ErrorMessage.
                case 500:
                    this.Result = CommandResult.NoRecordsFound;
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
                // No properties are used; the output depends only on base.ToString().
                return $"{base.ToString()} SESSION_ID ALL\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
