/*
 * Represents the PROJECT SAVE request, with an optional project name. ToString adds the name only
 * when it contains non-whitespace text. CheckResponse maps code 200 to Success with ErrorCode -1
 * and an empty message, and any other code to Failure with the reported code and message.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectSaveCommand : CGateCommand
    {
        #region Constructors

        public ProjectSaveCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Stores the name that ToString adds; leaving it null gives the nameless form.
        /// </summary>
        public ProjectSaveCommand(string projectname) : base()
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

                // Every code other than 200 is treated as a failure.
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
                // A null, empty or whitespace-only name produces no suffix at all, so the line
                // ends "PROJECT SAVE\r\n"; "p1" yields "PROJECT SAVE p1\r\n".
                var projectname = string.IsNullOrWhiteSpace(this.ProjectName) ? string.Empty : " " + this.ProjectName;

                return $"{base.ToString()} PROJECT SAVE{projectname}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
