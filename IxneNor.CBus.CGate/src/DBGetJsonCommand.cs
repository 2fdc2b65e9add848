/*
 * Builds a DBGETJSON request from an attribute, an address and an optional tag-map flag, then
 * classifies the reply. Values come from the three-argument constructor or, for the two strings,
 * from setters. ToString() formats the line, and CheckResponse records the result in the inherited
 * Result, ErrorCode and ErrorMessage.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    public class DBGetJsonCommand : CGateCommand
    {
        /// <summary>
        /// Only the three-argument constructor sets this field, and no property exposes it. After
        /// the parameterless constructor it therefore stays false.
        /// </summary>
        private bool includeTagmap;

        public DBGetJsonCommand() : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// The attribute is the first parameter here, and it is also written first in the command
        /// line.
        /// </summary>
        public DBGetJsonCommand(string parameterattribute, string parameteraddress, bool includetagmap = false)
            : base()
        {
            this.Log.Trace("Entered constructor (DBGetJsonCommand)");
            this.ParameterAddress = parameteraddress;
            this.ParameterAttribute = parameterattribute;
            this.includeTagmap = includetagmap;
            this.Log.Trace("Exited constructor (DBGetJsonCommand)");
        }

        public string ParameterAddress { get; set; }

        public string ParameterAttribute { get; set; }

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            int errorCode;
            string errorMessage;
            SplitResponse(response, out errorCode, out errorMessage);
            // Codes 345, 346 and 347 all count as success, with the same clearing of ErrorCode and
            // ErrorMessage. Any other code is Failure.
            switch (errorCode)
            {
                case 345:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;
                case 346:
                    this.Result = CommandResult.Success;
                    this.ErrorCode = -1;
                    this.ErrorMessage = string.Empty;
                    break;
                case 347:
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
                // When the flag is set it adds "yes" after the address. When it is not set, that
                // slot is empty, so attribute A and address B give "DBGETJSON A B " with a
                // trailing space.
                string commandtext = $"DBGETJSON {this.ParameterAttribute} {this.ParameterAddress} {(includeTagmap ? "yes" : "")}";
                return $"{base.ToString()} {commandtext}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }
    }
}
