/*
 * Represents the PROJECT START request, with an optional project name. The constructor stores the
 * name, and ToString appends it only when it holds non-whitespace text. CheckResponse records code
 * 200 as Success with cleared error fields, and any other code as Failure with the code and
 * message that SplitResponse extracted.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectStartCommand : CGateCommand
    {
        #region Constructors

        public ProjectStartCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Stores the name; leaving it null gives the nameless form.
        /// </summary>
        public ProjectStartCommand(string projectname) : base()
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

                // Any code other than 200 is a failure, and the code and message are kept.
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
                // A missing or whitespace-only name yields " PROJECT START\r\n" after the prefix;
                // "p1" yields " PROJECT START p1\r\n".
                var projectname = string.IsNullOrWhiteSpace(this.ProjectName) ? string.Empty : " " + this.ProjectName;

                return $"{base.ToString()} PROJECT START{projectname}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
