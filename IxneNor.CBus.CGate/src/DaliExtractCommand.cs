using NLog;

using IxneNor.CBus.Core.Classes;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Exract DALI settings gateway command
    /// </summary>
    public class DaliExtractCommand : CGateCommand
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliExtractCommand()
        {
            Log.Trace("Entered constructor");

            Log.Trace("Exited constructor");
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        public DaliExtractCommand(string sessionidentifier, string networkaddress, DaliConstants.DaliLine line = DaliConstants.DaliLine.BOTH, DaliConstants.DaliExtractType type = DaliConstants.DaliExtractType.FULL, string optionalparams = null)
        {
            Log.Trace("Entered DaliExtractCommand constructor (networkaddress)");

            // Only the session identifier and network address are required. Line and type default
            // to BOTH and FULL, and OptionalParams defaults to null.
            SessionIdentifier = sessionidentifier;
            NetworkAddress = networkaddress;
            ExtractLine = line;
            ExtractType = type;
            OptionalParams = optionalparams;

            Log.Trace("Exited DaliExtractCommand constructor (networkaddress)");
        }

        /// <summary>
        /// Unique session identifier
        /// </summary>
        public string SessionIdentifier { get; set; }

        /// <summary>
        /// Dali extract type
        /// </summary>
        public DaliConstants.DaliExtractType ExtractType { get; set; }

        /// <summary>
        /// Dali extract line
        /// </summary>
        public DaliConstants.DaliLine ExtractLine { get; set; }

        /// <summary>
        /// Extract optional parameters
        /// </summary>
        public string OptionalParams { get; set; }

        /// <summary>
        /// Gateway address for the network being addresses.
        /// </summary>
        public string NetworkAddress { get; set; }

        /// <summary>
        /// Check gateway response
        /// </summary>
        /// <param name="response">Gateway response received</param>
        public override void CheckResponse(string response)
        {
            Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out var code, out var data);

            // Examine Response Code
            if (code >= 400)
            {
                // Any code of 400 or above fails, carrying the code and reply text, whatever the
                // earlier state was.
                Result = CommandResult.Failure;
                ErrorCode = code;
                ErrorMessage = data;
            }
            else
            {
                // According to KB:
                // Code 201 - Command Accepted But Nothing Done (e.g. there are already too many failures, so the extract exits early)
                // A gateway exit with failure depends on if data available cannot be obtained, so it is better to return a 201 and give the tech a chance
                // to read the errors and determine the issue
                if (code == 200)
                {
                    // Only exactly 200 sets success. Other codes below 400, 201 among them, leave
                    // Result, ErrorCode and ErrorMessage untouched, so any earlier state persists.
                    Result = CommandResult.Success;
                    ErrorCode = -1;
                    ErrorMessage = string.Empty;
                }
            }

            Log.Trace("Exited CheckResponse()");
        }

        /// <summary>
        /// Returns string representation of DALI Extract Settings
        /// </summary>
        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                // ExtractLine is written as its numeric enum value and ExtractType as its enum
                // name. The template puts two spaces before \r\n. A null OptionalParams becomes
                // empty, so three spaces follow the type; "x" gives "<type> x  \r\n".
                return $"{base.ToString()} DALI SESSION EXTRACT {SessionIdentifier} {NetworkAddress} {(int)ExtractLine} {ExtractType.ToString()} {OptionalParams ?? string.Empty}  \r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
