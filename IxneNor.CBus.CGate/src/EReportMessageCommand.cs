/*
 * Turns one free-text parameter into an EREPORT MESSAGE line and maps the server's numeric reply
 * onto the inherited Result, ErrorCode and ErrorMessage fields. ToString builds the outgoing text,
 * and CheckResponse reads the reply afterwards through SplitResponse.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Builds EREPORT MESSAGE with a single free-text parameter. Reply 200 is success; anything
    /// else is a failure.
    /// </summary>
    public class EReportMessageCommand : CGateCommand
    {
        /// <summary>
        /// This is the only constructor, so a parameter is given at creation, though null is
        /// accepted and the property can be reassigned later.
        /// </summary>
        public EReportMessageCommand(string parameter)
            : base()
        {
            this.Log.Trace("Entered EReportMessageCommand constructor");
            this.Parameter = parameter;
            this.Log.Trace("Exited EReportMessageCommand constructor");
        }

        public string Parameter { get; set; }

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            int errorCode;
            string errorMessage;
            SplitResponse(response, out errorCode, out errorMessage);
            switch (errorCode)
            {
                case 200:
                    this.Result = CommandResult.Success;
                    // Success resets ErrorCode to -1 and clears the message, so no code from an
                    // earlier reply remains.
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;
                default:
                    // Any code other than 200 lands here, and the server's code and text are kept
                    // unchanged for the caller.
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
                // Parameter is appended unquoted after MESSAGE. A null value interpolates as
                // empty.
                return $"{base.ToString()} EREPORT MESSAGE {Parameter}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }
    }
}
