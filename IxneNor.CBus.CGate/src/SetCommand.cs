using NLog;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Represents a set command
    /// </summary>
    public class SetCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public SetCommand()
        {
            Log.Trace("Entered constructor");

            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Class constructor 2
        /// </summary>
        /// <param name="parameteraddress">Parameter address</param>
        public SetCommand(string parameteraddress)
        {
            Log.Trace("Entered constructor (parameteraddress)");

            ParameterAddress = parameteraddress;

            Log.Trace("Exited constructor (parameteraddress)");
        }

        /// <summary>
        /// Class constructor 3
        /// </summary>
        /// <param name="parameteraddress">Parameter address</param>
        /// <param name="value">Value</param>
        public SetCommand(string parameteraddress, string value)
        {
            Log.Trace("Entered constructor (parameteraddress, value)");

            ParameterAddress = parameteraddress;
            // Of the constructors, only this one sets Value; otherwise it stays null until
            // assigned.
            Value = value;

            Log.Trace("Exited constructor (parameteraddress, value)");
        }

        /// <summary>
        /// Parameter address
        /// </summary>
        public string ParameterAddress { get; set; }

        /// <summary>
        /// Value (part of optional params)
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Check gateway response
        /// </summary>
        /// <param name="response">Gateway response received</param>
        public override void CheckResponse(string response)
        {
            Log.Trace("Entered CheckResponse()");

            // Code 200 is the only success. Every other code is a failure, with the code kept and
            // the reply text used as ErrorMessage.
            SplitResponse(response, out var code, out var data);

            // Examine Response Code
            switch (code)
            {
                case 200:
                    Result = CommandResult.Success;
                    // -1 stands for no error code on success.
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
        /// Returns string representation of set command
        /// </summary>
        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                // Fields are space separated and the line ends in \r\n. ParameterAddress "p" with
                // Value "5" gives "... SET p 5\r\n". A null Value gives "... SET p \r\n", with a
                // trailing space.
                return $"{base.ToString()} SET {ParameterAddress} {Value}\r\n";
            }
            finally
            {
                // Runs after the string is built, so the exit is logged even if building it
                // throws.
                Log.Trace("Exited ToString()");
            }
        }
    }
}
