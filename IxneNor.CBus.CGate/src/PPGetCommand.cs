/*
 * Composes a PP GET request that reads one named parameter from a session, then classifies the
 * reply. Both values come from the two-argument constructor or the setters. ToString() builds the
 * line, and CheckResponse sets the inherited Result, ErrorCode and ErrorMessage, except for one
 * code that is left without effect.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class PPGetCommand : CGateCommand
    {
        #region Constructors
        public PPGetCommand()
            : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Session and parameter names are stored unchanged, with no validation.
        /// </summary>
        public PPGetCommand(string sessionname, string parametername)
            : base()
        {
            this.Log.Trace("Entered constructor (sessionname) (parametername)");
            this.SessionName = sessionname;
            this.ParameterName = parametername;
            this.Log.Trace("Exited constructor (sessionname) (parametername)");
        }
        #endregion

        #region Interface Properties

        public string SessionName
        {
            get;
            set;
        }

        public string ParameterName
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
            // 315 is Success, 120 keeps the previous outcome, and any other code is Failure with
            // the reply's code and message.
            switch (errorCode)
            {
                case 315:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;
                case 120: // Occurs when the command is cancelled before completion
                    // Because nothing is assigned, the command reports whatever Result it held
                    // before this reply.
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
                // Session S and parameter P give "<base> PP GET S P\r\n". Either value left null
                // leaves its slot empty, with the separating space still present.
                return $"{base.ToString()} PP GET {this.SessionName} {this.ParameterName}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }
        #endregion
    }
}
