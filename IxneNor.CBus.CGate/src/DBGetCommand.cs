/*
 * Produces a DBGET request for one parameter address and judges the reply. The address comes from
 * the one-argument constructor or from the ParameterAddress setter after the parameterless one.
 * ToString() is sent to the server, and CheckResponse stores the outcome in the inherited Result,
 * ErrorCode and ErrorMessage.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class DBGetCommand : CGateCommand
    {
        public DBGetCommand() : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        public DBGetCommand(string parameteraddress)
            : base()
        {
            this.Log.Trace("Entered constructor (parameteraddress)");
            this.ParameterAddress = parameteraddress;
            this.Log.Trace("Exited constructor (parameteraddress)");
        }

        public string ParameterAddress { get; set; }

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            int errorCode;
            string errorMessage;
            SplitResponse(response, out errorCode, out errorMessage);
            // Only 342 means success. Any other code is recorded as Failure, with the code and
            // message carried over so the caller can report them.
            switch (errorCode)
            {
                case 342:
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
                // For example, an address of P gives "<base> DBGET P\r\n". If the address is never
                // set, the line ends right after "DBGET ".
                return $"{base.ToString()} DBGET {this.ParameterAddress}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }
    }
}
