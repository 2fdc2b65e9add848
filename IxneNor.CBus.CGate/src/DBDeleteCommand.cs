/*
 * Formats a DBDELETE request for one database address and classifies the reply. This class has
 * only the one-argument constructor, so the address is supplied when the object is created.
 * ToString() produces the line to send, and CheckResponse turns the reply into Result, ErrorCode
 * and ErrorMessage.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class DBDeleteCommand : CGateCommand
    {
        public DBDeleteCommand(string dbaddress)
            : base()
        {
            this.Log.Trace("Entered Constructor (dbaddress)");
            this.DBAddress = dbaddress;
            this.Log.Trace("Exited Constructor (dbaddress)");
        }

        public string DBAddress { get; set; }

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            int errorCode;
            string errorMessage;
            SplitResponse(response, out errorCode, out errorMessage);
            // Code 200 is the only success. Every other code is Failure and keeps the code and
            // message that SplitResponse extracted.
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
                // The address is inserted as given. A null address produces " DBDELETE \r\n" after
                // the base prefix.
                return $"{base.ToString()} DBDELETE {this.DBAddress}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }
    }
}
