/*
 * Represents the PROJECT LOAD request, with an optional project name and an optional file name.
 * The constructors let callers supply neither, the project only, or both. ToString includes the
 * file name only when a project name is also present. CheckResponse treats both 200 and 464 as
 * Success with cleared error fields, while any other code becomes Failure with the reported code
 * and message.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectLoadCommand : CGateCommand
    {
        #region Constructors

        public ProjectLoadCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        public ProjectLoadCommand(string projectname) : base()
        {
            this.Log.Trace("Entered constructor (projectname)");

            this.ProjectName = projectname;

            this.Log.Trace("Exited constructor (projectname)");
        }

        /// <summary>
        /// FileName is assigned before ProjectName; both are auto-properties, so the order has no
        /// effect.
        /// </summary>
        public ProjectLoadCommand(string projectname, string filename) : base()
        {
            this.Log.Trace("Entered constructor (projectname, filename)");

            this.FileName = filename;

            this.ProjectName = projectname;

            this.Log.Trace("Exited constructor (projectname, filename)");
        }

        #endregion Constructors

        #region Public Properties

        public string ProjectName { get; set; }

        public string FileName { get; set; }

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

                // Code 464 gets the same treatment as 200, so a caller cannot tell the two apart
                // from Result alone.
                case 464:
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
                // A FileName without a ProjectName is dropped: the check below fails on the empty
                // projectname, so only "PROJECT LOAD" is sent. With "p1" and "f.xml" the suffix
                // becomes " p1 f.xml".
                var projectname = string.IsNullOrWhiteSpace(this.ProjectName) ? string.Empty : " " + this.ProjectName;

                if (!string.IsNullOrWhiteSpace(projectname) && !string.IsNullOrWhiteSpace(this.FileName))
                {
                    projectname += " " + this.FileName;
                }

                return $"{base.ToString()} PROJECT LOAD{projectname}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
