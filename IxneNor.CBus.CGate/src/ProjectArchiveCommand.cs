/*
 * Represents the PROJECT ARCHIVE request, which names a project and an archive file. The
 * two-argument constructor stores both, and ToString writes the project before the file after the
 * base prefix. CheckResponse marks code 200 as Success and every other code as Failure with the
 * split code and message.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectArchiveCommand : CGateCommand
    {
        #region Constructors
        public ProjectArchiveCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// The parameters come in project, file order even though the body assigns ArchiveFile
        /// first; the assignment order has no effect.
        /// </summary>
        public ProjectArchiveCommand(string projectname, string archivefile) : base()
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

                // Failure copies errorNumber and errorMessage exactly as SplitResponse returned
                // them, without further checks.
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
                // The project name precedes the archive file: "p1" and "p1.zip" give " PROJECT
                // ARCHIVE p1 p1.zip\r\n" after the prefix.
                return $"{base.ToString()} PROJECT ARCHIVE {this.ProjectName} {this.ArchiveFile}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
