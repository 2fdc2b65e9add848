/*
 * Represents the PROJECT DELETE request for one named project. Unlike the close, save and use
 * commands, ToString always writes the separating space and the name, so an unset ProjectName
 * leaves a trailing space before CRLF. CheckResponse maps code 200 to Success and all other codes
 * to Failure with the reported code and message.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectDeleteCommand : CGateCommand
    {
        #region Constructors
        public ProjectDeleteCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Stores the single project name that ToString appends.
        /// </summary>
        public ProjectDeleteCommand(string projectname) : base()
        {
            this.Log.Trace("Entered constructor (projectname)");

            this.ProjectName = projectname;

            this.Log.Trace("Exited constructor (projectname)");
        }

        #endregion Constructors

        #region Public Properties

        public string ProjectName { get; set; }

        #endregion Public Properties

        #region Override Methods

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out int errorNumber, out string errorMessage);

            switch (errorNumber)
            {
                case 200:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;

                // Any code other than 200 becomes a failure, and the reported code and message are
                // kept.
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
                // No whitespace check is made here, so the name is written exactly as held.
                return $"{base.ToString()} PROJECT DELETE {this.ProjectName}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
