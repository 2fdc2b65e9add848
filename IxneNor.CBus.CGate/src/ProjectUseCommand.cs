/*
 * Represents the PROJECT USE request, with an optional project name. ToString appends the name
 * only when it holds non-whitespace text. CheckResponse treats code 200 as Success with cleared
 * error fields and turns any other code into Failure with the code and message from SplitResponse.
 * Entry and exit of each member are traced.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectUseCommand : CGateCommand
    {
        #region Constructors
        public ProjectUseCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Stores the name that ToString appends; without it the nameless form is sent.
        /// </summary>
        public ProjectUseCommand(string projectname) : base()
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

                // Any code other than 200 is recorded as a failure.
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
                // Blank names are dropped along with their space: "p1" gives " PROJECT USE p1\r\n"
                // after the prefix, and a blank name gives " PROJECT USE\r\n".
                var projectname = string.IsNullOrWhiteSpace(this.ProjectName) ? string.Empty : " " + this.ProjectName;

                return $"{base.ToString()} PROJECT USE{projectname}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
