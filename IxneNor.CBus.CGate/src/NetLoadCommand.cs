/*
 * Formats a NET LOAD request in one of two forms, chosen by whether ProjectName is set, and checks
 * the reply. There is only a parameterless constructor, so the name must be assigned through the
 * setter before ToString() is called. CheckResponse sets Result, ErrorCode and ErrorMessage from
 * the reply.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class NetLoadCommand : CGateCommand
    {
        #region Constructors
        public NetLoadCommand()
            : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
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
            // Code 200 is the only success. Anything else is Failure with the reply's code and
            // message.
            switch (errorCode)
            {
                case 200:
                    this.Result = CommandResult.Success;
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
                // A null or empty name selects "NET LOAD DB". A name P selects "NET LOAD FILE P".
                // A whitespace-only name is not empty, so it takes the FILE form.
                if(string.IsNullOrEmpty(this.ProjectName))
                    return $"{base.ToString()} NET LOAD DB\r\n";
                else
                    return $"{base.ToString()} NET LOAD FILE {this.ProjectName}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
            
        }

        #endregion
    }
}
