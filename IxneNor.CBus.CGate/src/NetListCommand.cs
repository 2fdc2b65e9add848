/*
 * Builds a NET LIST request, optionally qualified by a project name, and sorts the reply into
 * three outcomes. The name comes from either constructor or the setter. ToString() formats the
 * request, and CheckResponse maps the reply onto the inherited Result, ErrorCode and ErrorMessage.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class NetListCommand : CGateCommand
    {
        #region Constructors
        public NetListCommand()
            : base()
        {
            this.Log.Trace("Entered constructor");
            // The parameterless constructor sets an empty name rather than leaving it null, so the
            // request lists without a project qualifier.
            this.ProjectName = string.Empty;
            this.Log.Trace("Exited constructor");
        }

        public NetListCommand(string projectname)
            : base()
        {
            this.Log.Trace("Entered constructor (projectname)");
            this.ProjectName = projectname;
            this.Log.Trace("Exited constructor (projectname)");
        }
        #endregion

        #region Interface Properties
        public string ProjectName
        {
            get;
            set;            
        }

        #endregion

        #region Interface Methods
        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            int errorCode;
            string errorMessage;
            SplitResponse(response, out errorCode, out errorMessage);
            // 131 is Success. 132 is NoRecordsFound with the error fields cleared, so an empty
            // list is not reported as an error. Any other code is Failure.
            switch (errorCode)
            {
                case 131: // Network details.  Syntax: <network ID> <state> <comment> <comment> <comment> 
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;

                case 132: //No Networks are defined
                    this.Result = CommandResult.NoRecordsFound;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;

                default:
                    this.Result = CommandResult.Failure;
                    this.ErrorCode = errorCode;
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
                // A null name is replaced with an empty string, so ProjectName set to null still
                // gives "NET LIST \r\n". A name of P gives "NET LIST P\r\n".
                string databasePath = this.ProjectName ?? "";
                return $"{base.ToString()} NET LIST {databasePath}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }

        #endregion
    }
}
