/*
 * Represents the PROJECT DIR request, with an optional ALL switch. ToString appends ALL when
 * ShowAll is true. CheckResponse distinguishes two non-error codes: 123 becomes Success and 124
 * becomes NoRecordsFound, both with ErrorCode -1 and an empty message. Any other code is a Failure
 * carrying the split code and message.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class ProjectDirCommand : CGateCommand
    {
        #region Constructors

        public ProjectDirCommand() : base()
        {
            this.Log.Trace("Entered constructor");

            this.Log.Trace("Exited constructor");
        }

        public ProjectDirCommand(bool all) : base()
        {
            this.Log.Trace("Entered constructor (all)");

            this.ShowAll = all;

            this.Log.Trace("Exited constructor (all)");
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Defaults to false, so the parameterless constructor produces the plain PROJECT DIR form.
        /// </summary>
        public bool ShowAll { get; set; } = false;

        #endregion Public Properties

        #region Override Methods

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out int errorNumber, out string errorMessage);

            switch (errorNumber)
            {
                case 123:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;

                // Code 124 is not treated as an error: the error fields are cleared just as for
                // success, and only Result differs.
                case 124:
                    this.Result = CommandResult.NoRecordsFound;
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
                // True gives " PROJECT DIR ALL\r\n" after the prefix; false gives " PROJECT
                // DIR\r\n".
                var argument = this.ShowAll ? " ALL" : string.Empty;

                return $"{base.ToString()} PROJECT DIR{argument}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion Override Methods
    }
}
