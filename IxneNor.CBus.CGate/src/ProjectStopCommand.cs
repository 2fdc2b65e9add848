/*
 * Represents the PROJECT STOP request, with an optional project name. The constructor only stores
 * the name, and ToString adds it with a leading space when it holds non-whitespace text.
 * CheckResponse sets Success, ErrorCode -1 and an empty message for code 200, and Failure with the
 * reported code and message for any other code.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectStopCommand : CGateCommand
    {
        #region Constructors

        public ProjectStopCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Stores the name; the parameterless constructor leaves it null, which produces the
        /// nameless form.
        /// </summary>
        public ProjectStopCommand(string projectname) : base()
        {
            this.Log.Trace("Entered constructor(projectname)");

            this.ProjectName = projectname;

            this.Log.Trace("Exited constructor(projectname)");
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

                // Every reply code besides 200 ends here as a failure.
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
                // Example: ProjectName "p1" gives " PROJECT STOP p1\r\n" after the prefix, while
                // null or "  " gives " PROJECT STOP\r\n".
                var projectname = string.IsNullOrWhiteSpace(this.ProjectName) ? string.Empty : " " + this.ProjectName;

                return $"{base.ToString()} PROJECT STOP{projectname}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
