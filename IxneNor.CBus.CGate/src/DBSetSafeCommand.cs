/*
 * Composes a DBSETSAFE request that assigns a value to a parameter address and interprets the
 * reply. It has the same three constructors and two settable properties as the DBSET command, and
 * differs only in the verb written by ToString(). CheckResponse records the outcome in the
 * inherited Result, ErrorCode and ErrorMessage.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class DBSetSafeCommand : CGateCommand
    {
        public DBSetSafeCommand() : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        public DBSetSafeCommand(string parameteraddress)
            : base()
        {
            this.Log.Trace("Entered constructor (parameteraddress)");
            this.ParameterAddress = parameteraddress;
            this.Log.Trace("Exited constructor (parameteraddress)");
        }

        /// <summary>
        /// Stores the address and value as given, without any checks.
        /// </summary>
        public DBSetSafeCommand(string parameteraddress, string value)
            : base()
        {
            this.Log.Trace("Entered constructor (parameteraddress, value)");
            this.ParameterAddress = parameteraddress;
            this.Value = value;
            this.Log.Trace("Exited constructor (parameteraddress, value)");
        }

        public string ParameterAddress { get; set; }

        public string Value { get; set; }

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            int errorCode;
            string errorMessage;
            SplitResponse(response, out errorCode, out errorMessage);
            // Only 200 is treated as success. Any other code gives Failure, and the code and
            // message taken from the reply are kept for the caller.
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
                // Address and value are written bare and separated by one space. For example,
                // address A and value 5 give "<base> DBSETSAFE A 5\r\n". If Value is null, that
                // slot is left empty.
                return $"{base.ToString()} DBSETSAFE {this.ParameterAddress} {this.Value}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }
    }
}
