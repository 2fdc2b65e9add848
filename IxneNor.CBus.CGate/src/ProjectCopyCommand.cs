/*
 * Represents the PROJECT COPY request from an existing project name to a new one. ToString writes
 * the source name first and the new name second after the base prefix. CheckResponse accepts only
 * code 200 as Success and records any other code and its message as Failure.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectCopyCommand : CGateCommand
    {
        #region Constructors
        public ProjectCopyCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// The parameters come in source, new order; the body assigns them the other way round,
        /// which makes no difference.
        /// </summary>
        public ProjectCopyCommand(string projectname, string newprojectname) : base()
        {
            this.Log.Trace("Entered constructor(projectname, newprojectname)");

            this.NewProjectName = newprojectname;
            this.ProjectName = projectname;

            this.Log.Trace("Exited constructor(projectname, newprojectname)");
        }

        #endregion Constructors

        #region Public Properties

        public string NewProjectName { get; set; }
        public string ProjectName { get; set; }

        #endregion Public Properties

        #region Override Methods

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out int errorNumber, out string errorMessage);

            // Only 200 counts as success here, so any other reply code is reported as a failure.
            switch (errorNumber)
            {
                case 200:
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
                // Example: ProjectName "a" and NewProjectName "b" give " PROJECT COPY a b\r\n"
                // after the prefix; swapping the properties would copy in the other direction.
                return $"{base.ToString()} PROJECT COPY {this.ProjectName} {this.NewProjectName}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
