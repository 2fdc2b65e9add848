using NLog;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// DALI gateway command
    /// </summary>
    public class DaliGetCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliGetCommand()
        {
            Log.Trace("Entered constructor");

            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Class constructor 2
        /// </summary>
        /// <param name="sessiondentifier">Session identifier</param>
        /// <param name="parameteraddress">Parameter address</param>
        public DaliGetCommand(string sessiondentifier, string parameteraddress)
        {
            Log.Trace("Entered DaliGetCommand constructor (sessiondentifier, parameteraddress)");

            SessionIdentifier = sessiondentifier;
            ParameterAddress = parameteraddress;

            Log.Trace("Exited DaliGetCommand constructor (sessiondentifier, parameteraddress)");
        }

        /// <summary>
        /// Unique session identifier
        /// </summary>
        public string SessionIdentifier { get; set; }

        /// <summary>
        /// Parameter address to interrogate
        /// </summary>
        public string ParameterAddress { get; set; }

        /// <summary>
        /// Check gateway response
        /// </summary>
        /// <param name="response">Gateway response received</param>
        public override void CheckResponse(string response)
        {
            Log.Trace("Entered CheckResponse()");

            // Both 200 and 120 count as success here, so a not-in-session reply is not an error.
            // DaliMultiGetCommand instead leaves state untouched on 120.
            SplitResponse(response, out var code, out var data);

            switch (code)
            {
                // Example: 200 OK: SESSION_ID GET 1 <parameter> <value> <timestamp> <flags>
                case 200:
                    Result = CommandResult.Success;
                    ErrorCode = -1;
                    ErrorMessage = string.Empty;
                    break;

                // Example: 120 OK: SESSION_ID GET NOT_IN_SESSION
                case 120:
                    // This sets the same state as 200, and the reply text is not kept, so Result
                    // alone cannot tell the two apart.
                    Result = CommandResult.Success;
                    ErrorCode = -1;
                    ErrorMessage = string.Empty;
                    break;

                default:
                    Result = CommandResult.Failure;
                    ErrorCode = code;
                    ErrorMessage = data;
                    break;
            }

            Log.Trace("Exited CheckResponse()");
        }

        /// <summary>
        /// Returns string representation of session get
        /// </summary>
        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                // A blank ParameterAddress drops the fragment entirely, giving "... GET 3 \r\n"
                // for session "3". With "x", the fragment's own space adds to the template's,
                // giving "... GET 3  x\r\n".
                var paramaddressparam = string.IsNullOrWhiteSpace(ParameterAddress) ? string.Empty : $" {ParameterAddress}";

                return $"{base.ToString()} DALI SESSION GET {SessionIdentifier} {paramaddressparam}\r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
