/*
 * Represents the PROJECT RENAME request from a current project name to a new one. The constructor
 * stores both names, and ToString writes the current name and then the new one after the base
 * prefix. CheckResponse maps code 200 to Success and any other code to Failure carrying the
 * reported code and message.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectRenameCommand : CGateCommand
    {
        #region Constructors
        public ProjectRenameCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// The argument order matches the output order: projectname first, newprojectname second.
        /// </summary>
        public ProjectRenameCommand(string projectname, string newprojectname) : base()
        {
            this.Log.Trace("Entered constructor (projectname, newprojectname)");

            this.ProjectName = projectname;
            this.NewProjectName = newprojectname;

            this.Log.Trace("Exited constructor (projectname, newprojectname)");
        }

        #endregion Constructors

        #region Public Properties

        public string ProjectName { get; set; }
        public string NewProjectName { get; set; }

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

                // Failure keeps both the code and the message, so the caller sees the reported
                // reason.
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
                // Example: "old" and "new" produce " PROJECT RENAME old new\r\n" after the prefix.
                // Neither name is checked for spaces or emptiness, so an unset name leaves a
                // doubled space.
                return $"{base.ToString()} PROJECT RENAME {this.ProjectName} {this.NewProjectName}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
