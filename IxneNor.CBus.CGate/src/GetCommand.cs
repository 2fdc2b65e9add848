/*
 * Formats a GET request for an object, optionally narrowed to one parameter address, and judges
 * the reply. Values come from the two-argument constructor or from setters. ToString() builds the
 * line, and CheckResponse stores the outcome in the inherited Result, ErrorCode and ErrorMessage.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class GetCommand : CGateCommand
    {
        public GetCommand() : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Both values are stored as given. The parameter address may be left blank to request the
        /// object alone.
        /// </summary>
        public GetCommand(string objectidentifier, string parameteraddress) : base()
        {
            this.Log.Trace("Entered constructor (objectidentifier, parameteraddress)");
            this.ObjectIdentifier = objectidentifier;
            this.ParameterAddress = parameteraddress;
            this.Log.Trace("Exited constructor (objectidentifier, parameteraddress)");
        }


        public string ObjectIdentifier { get; set; }
        public string ParameterAddress { get; set; }

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            int errorCode;
            string errorMessage;
            SplitResponse(response, out errorCode, out errorMessage);
            // Only 300 means success. Anything else is Failure and carries the server's code and
            // message.
            switch (errorCode)
            {
                case 300:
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
                // A blank or whitespace-only address is dropped together with its separating
                // space. Object X alone gives "GET X\r\n", and object X with address Y gives "GET
                // X Y\r\n".
                string parAddress = string.IsNullOrWhiteSpace(ParameterAddress) ? string.Empty : " " + ParameterAddress;
                return $"{base.ToString()} GET {this.ObjectIdentifier}{parAddress}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }
    }
}
