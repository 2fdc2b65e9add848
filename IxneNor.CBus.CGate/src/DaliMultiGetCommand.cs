using NLog;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// DALI gateway command
    /// </summary>
    public class DaliMultiGetCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliMultiGetCommand()
        {
            Log.Trace("Entered constructor");

            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Class constructor 2
        /// </summary>
        /// <param name="sessiondentifier">Session identifier</param>
        /// <param name="parameteraddress">Parameter address</param>
        public DaliMultiGetCommand(string sessiondentifier, string parameteraddress)
        {
            Log.Trace("Entered DaliMultiGetCommand constructor (sessiondentifier, parameteraddress)");

            SessionIdentifier = sessiondentifier;
            // Takes the same session identifier and parameter address as the single GET command.
            ParameterAddress = parameteraddress;

            Log.Trace("Exited DaliMultiGetCommand constructor (sessiondentifier, parameteraddress)");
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

            // 200 is success, 120 is skipped, and every other code fails with its code and text.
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
                // Returning 120 hard abort, causes unnesisary calls
                case 120:
                    // Result, ErrorCode and ErrorMessage keep the values they had before this
                    // reply, so a 120 marks neither success nor failure.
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
        /// Returns string representation of session multiget
        /// </summary>
        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                var paramaddressparam = string.IsNullOrWhiteSpace(ParameterAddress) ? string.Empty : $" {ParameterAddress}";

                // A blank ParameterAddress drops the fragment entirely, giving "... MULTIGET 3
                // \r\n" for session "3". With "x", the fragment's own space adds to the
                // template's, giving "... MULTIGET 3  x\r\n".
                return $"{base.ToString()} DALI SESSION MULTIGET {SessionIdentifier} {paramaddressparam}\r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
