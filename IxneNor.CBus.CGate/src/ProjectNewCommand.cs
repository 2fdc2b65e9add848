/*
 * Represents the PROJECT NEW request for one project name, written after the base prefix with a
 * single separating space and CRLF. Construction only stores the name. CheckResponse records code
 * 200 as Success with ErrorCode -1 and an empty message, and any other code as Failure with the
 * code and message from SplitResponse.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectNewCommand : CGateCommand
    {
        #region Constructors
        public ProjectNewCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// The parameterless constructor leaves ProjectName null, which ToString writes as empty
        /// text after the space.
        /// </summary>
        public ProjectNewCommand(string projectname) : base()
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

                // Every reply other than 200 is reported as Failure, and its code and message are
                // kept for the caller.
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
                // Example: ProjectName "p1" gives " PROJECT NEW p1\r\n" after the prefix.
                return $"{base.ToString()} PROJECT NEW {this.ProjectName}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
