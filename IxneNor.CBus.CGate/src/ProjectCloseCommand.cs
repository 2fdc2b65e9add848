/*
 * Represents the PROJECT CLOSE request, where the project name is optional. ToString adds the name
 * only when it holds non-whitespace text. CheckResponse maps code 200 to Success and everything
 * else to Failure carrying the reported code and message.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectCloseCommand : CGateCommand
    {
        #region Constructors
        public ProjectCloseCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// The parameterless constructor leaves ProjectName null, which ToString turns into the
        /// bare PROJECT CLOSE form.
        /// </summary>
        public ProjectCloseCommand(string projectname) : base()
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
                // A null, empty or whitespace-only name gives an empty suffix; otherwise the name
                // gets one leading space. So "p1" yields " PROJECT CLOSE p1\r\n" after the base
                // prefix, and no name yields " PROJECT CLOSE\r\n".
                var projectname = string.IsNullOrWhiteSpace(this.ProjectName) ? string.Empty : " " + this.ProjectName;

                return $"{base.ToString()} PROJECT CLOSE{projectname}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
