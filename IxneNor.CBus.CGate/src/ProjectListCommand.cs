/*
 * Represents the argument-free PROJECT LIST request, whose text is the base prefix plus PROJECT
 * LIST and CRLF. CheckResponse reads the code from SplitResponse: 123 sets Success and 124 sets
 * NoRecordsFound, and both reset ErrorCode to -1 and ErrorMessage to empty. Any other code sets
 * Failure with the reported code and message.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectListCommand : CGateCommand
    {
        #region Constructors
        public ProjectListCommand() : base()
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
                case 123:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;

                // NoRecordsFound is kept apart from Failure, so an empty result does not fill
                // ErrorCode or ErrorMessage.
                case 124:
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
                // No properties feed the command, so the text depends only on base.ToString().
                return $"{base.ToString()} PROJECT LIST\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
