/*
 * Represents the PROJECT RESTORE request, which pairs a project name with an archive file.
 * ToString writes the project name and then the archive file after the base prefix. CheckResponse
 * treats only code 200 as Success and records any other code and its message as Failure.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectRestoreCommand : CGateCommand
    {
        #region Constructors
        public ProjectRestoreCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Both names are stored as given; the body sets ArchiveFile before ProjectName, which has
        /// no effect on the result.
        /// </summary>
        public ProjectRestoreCommand(string projectname, string archivefile) : base()
        {
            this.Log.Trace("Entered constructor(projectname, archivefile)");

            this.ArchiveFile = archivefile;

            this.ProjectName = projectname;

            this.Log.Trace("Exited constructor(projectname, archivefile)");
        }

        #endregion Constructors

        #region Public Properties

        public string ArchiveFile { get; set; }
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

                // Failure stores the code and message exactly as SplitResponse returns them.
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
                // Example: "p1" and "p1.zip" give " PROJECT RESTORE p1 p1.zip\r\n" after the
                // prefix.
                return $"{base.ToString()} PROJECT RESTORE {this.ProjectName} {this.ArchiveFile}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
