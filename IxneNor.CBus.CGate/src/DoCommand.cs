/*
 * Formats a DO request that invokes a named method on an object, with any number of extra
 * arguments, and classifies the reply. The constructor takes the object, the method and a params
 * list. ToString() joins them into one line, and CheckResponse sets Result, ErrorCode and
 * ErrorMessage from the reply.
 */
namespace IxneNor.CBus.CGate.CommandApi
{
    using System.Linq;

    public class DoCommand : CGateCommand
    {
        public DoCommand() : base()
        {
            this.Log.Trace("Entered constructor");
            this.Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Because the parameter list uses params, callers may pass no trailing arguments. In that
        /// case Parameters is an empty array rather than null.
        /// </summary>
        public DoCommand(string objectidentifier, string methodname, params string[] parameters)
            : base()
        {
            this.Log.Trace("Entered constructor (objectidentifier, methodname)");
            this.ObjectIdentifier = objectidentifier;
            this.MethodName = methodname;
            this.Parameters = parameters;
            this.Log.Trace("Exited constructor (objectidentifier, methodname)");
        }

        public string ObjectIdentifier { get; set; }

        public string MethodName { get; set; }

        public string[] Parameters { get; set; }

        public override void CheckResponse(string response)
        {
            this.Log.Trace("Entered CheckResponse()");
            int errorCode;
            string errorMessage;
            SplitResponse(response, out errorCode, out errorMessage);
            // Code 202 is the only success. All other codes are Failure, with the reply's code and
            // message kept.
            switch (errorCode)
            {
                case 202:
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
                // A null, empty or whitespace-only method name becomes an empty string. Any other
                // name gets a leading space.
                string methodName = string.IsNullOrWhiteSpace(MethodName) ? string.Empty : " " + MethodName;
                string pars = string.Empty;
                // A null or empty Parameters array leaves pars empty.
                if (Parameters != null && Parameters.Any())
                {
                    foreach (string par in Parameters)
                    {
                        // Each argument is appended after one space, in the order given.
                        pars += " " + par;
                    }
                }

                // For example, object X, method M and arguments a, b give methodName " M" and pars
                // " a b". The line is "<base> DO X  M  a b\r\n", with the template's own spaces
                // added to each piece's leading space.
                return $"{base.ToString()} DO {this.ObjectIdentifier} {methodName} {pars}\r\n";
            }
            finally
            {
                this.Log.Trace("Exited ToString()");
            }
        }
    }
}
