/*
 * Concrete command types, each pairing the text sent to the server with the reply codes it
 * accepts. ToString builds the wire line from base.ToString(), a keyword from CGateCommandStrings
 * and the arguments, ending in CRLF so SendCommandAsync adds none. CheckResponse splits a reply
 * into a numeric code and data through SplitResponse. On an accepted code it sets Result to
 * Success with ErrorCode -1 and an empty ErrorMessage; on any other code it records the code and
 * data as a failure. ReaderLoop calls CheckResponse for each line of the command's reply, so the
 * last line checked sets the final Result.
 */
using System.Diagnostics;

namespace IxneNor.CBus.CGate.CommandApi
{
    /// <summary>
    /// Requests the API version; only code 138 counts as success.
    /// </summary>
    public class ApiVerCommand : CGateCommand
    {
        public ApiVerCommand()
        {
            Log.Trace("Entered constructor");
            IncludeDetails = false;
            Log.Trace("Exited constructor");
        }

        public ApiVerCommand(bool includedetails)
        {
            Log.Trace("Entered constructor (includedetails)");
            IncludeDetails = includedetails;
            Log.Trace("Exited constructor (includedetails)");
        }

        public bool IncludeDetails { get; set; }

        public override void CheckResponse(string response)
        {
            Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out var code, out var data);

            switch (code)
            {
                case 138:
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

        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                // Example: with IncludeDetails true the line ends in the ApiVer keyword followed
                // by " DETAILS" and CRLF, while false leaves just the keyword.
                var details = IncludeDetails ? " DETAILS" : "";
                return $"{base.ToString()} {CGateCommandStrings.ApiVer}{details}\r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }

    /// <summary>
    /// Takes no arguments, and only code 206 counts as success.
    /// </summary>
    public class ConfirmCommand : CGateCommand
    {

        public ConfirmCommand()
        {            
        }

        public override void CheckResponse(string response)
        {
            SplitResponse(response, out var code, out var data);

            Log.Debug($"{nameof(code)} = {code}");
            Log.Debug("data = " + data);

            switch (code)
            {
                case 206:
                    Log.Info($"Received success response for command {CommandId} ({code})");
                    Result = CommandResult.Success;
                    ErrorCode = -1;
                    ErrorMessage = string.Empty;
                    break;
                // Every code other than 206 marks Failure and keeps that code and its data for the
                // caller.
                default:
                    Log.Info($"Received failure response for command {CommandId} ({code})");
                    Result = CommandResult.Failure;
                    ErrorCode = code;
                    ErrorMessage = data;
                    break;
            }


            Log.Trace("Exited CheckResponse()");
        }

        public override string ToString()
        {
            return $"{base.ToString()} {CGateCommandStrings.Confirm}\r\n";
        }
    }

    /// <summary>
    /// Sends an address and an element type; only code 301 counts as success.
    /// </summary>
    public class DBAddCommand : CGateCommand
    {
        public DBAddCommand(string dbaddress, string elementtype)
        {
            Log.Trace("Entered Constructor (dbaddress, elementtype)");
            DBAddress = dbaddress;
            ElementType = elementtype;
            Log.Trace("Exited Constructor (dbaddress, elementtype)");
        }

        public string DBAddress { get; set; }

        public string ElementType { get; set; }

        public override void CheckResponse(string response)
        {
            Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out var code, out var data);

            switch (code)
            {
                // Any other reply code, including 200, which DBAddSafeCommand accepts, marks
                // Failure for this command.
                case 301: // 3xx: DEVICE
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

        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                return $"{base.ToString()} {CGateCommandStrings.DbAdd} {DBAddress} {ElementType}\r\n";
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }

    /// <summary>
    /// Sends an address and an element type, with optional destination element and tag; codes 301
    /// and 200 both count as success.
    /// </summary>
    public class DBAddSafeCommand : CGateCommand
    {
        public DBAddSafeCommand(string dbaddress, string elementtype)
        {
            Log.Trace("Entered Constructor (dbaddress, elementtype)");
            DBAddress = dbaddress;
            ElementType = elementtype;
            Log.Trace("Exited Constructor (dbaddress, elementtype)");
        }

        /// <summary>
        /// Chains to the two-argument constructor, so sourceaddress is stored in DBAddress and
        /// destinationparentaddress in ElementType before the two destination fields are set.
        /// </summary>
        public DBAddSafeCommand(string sourceaddress, string destinationparentaddress, string destinationelementaddress,
            string destinationtagname)
            : this(sourceaddress, destinationparentaddress)
        {
            Log.Trace("Entered constructor (destinationelementaddress,destinationtagname)");

            DestinationElementAddress = destinationelementaddress;
            DestinationTagName = destinationtagname;

            Log.Trace("Exited constructor (destinationelementaddress,destinationtagname)");
        }

        public string DBAddress { get; set; }

        public string ElementType { get; set; }

        public string DestinationElementAddress { get; set; }

        public string DestinationTagName { get; set; }

        public override void CheckResponse(string response)
        {
            Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out var code, out var data);

            switch (code)
            {
                case 301: // 3xx: DEVICE
                    Result = CommandResult.Success;
                    ErrorCode = -1;
                    ErrorMessage = string.Empty;
                    break;

                case 200: // 2xx: DATABASE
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

        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                // The long form is used when either destination field holds non-whitespace text;
                // when both are blank, the short form is sent.
                if (string.IsNullOrWhiteSpace(DestinationElementAddress) &&
                    string.IsNullOrWhiteSpace(DestinationTagName))
                {
                    return $"{base.ToString()} {CGateCommandStrings.DbAddSafe} {DBAddress} {ElementType}\r\n";
                }
                else
                {
                    return
                        $"{base.ToString()} {CGateCommandStrings.DbAddSafe} {DBAddress} {ElementType} {DestinationElementAddress} {DestinationTagName}\r\n";
                }
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }

    /// <summary>
    /// Copies a source address under a destination parent, with optional destination element and
    /// tag; codes 301 and 200 both count as success.
    /// </summary>
    public class DBCopySafeCommand : CGateCommand
    {
        /// <summary>
        /// Leaves every address null; string interpolation in ToString then writes each one as
        /// empty text.
        /// </summary>
        public DBCopySafeCommand()
        {
            Log.Trace("Entered constructor");
            Log.Trace("Exited constructor");
        }

        public DBCopySafeCommand(string sourceaddress, string destinationparentaddress)
        {
            Log.Trace("Entered constructor (sourceaddress, destinationparentaddress)");
            SourceAddress = sourceaddress;
            DestinationParentAddress = destinationparentaddress;
            Log.Trace("Exited constructor (sourceaddress, destinationparentaddress)");
        }

        public DBCopySafeCommand(string sourceaddress, string destinationparentaddress,
            string destinationelementaddress,
            string destinationtagname)
            : this(sourceaddress, destinationparentaddress)
        {
            Log.Trace("Entered constructor (destinationelementaddress,destinationtagname)");

            DestinationElementAddress = destinationelementaddress;
            DestinationTagName = destinationtagname;

            Log.Trace("Exited constructor (destinationelementaddress,destinationtagname)");
        }

        public string SourceAddress { get; set; }

        public string DestinationParentAddress { get; set; }

        public string DestinationElementAddress { get; set; }

        public string DestinationTagName { get; set; }

        public override void CheckResponse(string response)
        {
            Log.Trace("Entered CheckResponse()");

            SplitResponse(response, out var code, out var data);

            switch (code)
            {
                case 301: // 3xx: DEVICE
                    Result = CommandResult.Success;
                    ErrorCode = -1;
                    ErrorMessage = string.Empty;
                    break;

                case 200: // 2xx: DATABASE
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

        public override string ToString()
        {
            Log.Trace("Entered ToString()");

            try
            {
                // As in DBAddSafeCommand, the long form is chosen as soon as either destination
                // field has non-whitespace text.
                if (string.IsNullOrWhiteSpace(DestinationElementAddress) &&
                    string.IsNullOrWhiteSpace(DestinationTagName))
                {
                    return
                        $"{base.ToString()} {CGateCommandStrings.DbCopySafe} {SourceAddress} {DestinationParentAddress}\r\n";
                }
                else
                {
                    return
                        $"{base.ToString()} {CGateCommandStrings.DbCopySafe} {SourceAddress} {DestinationParentAddress} {DestinationElementAddress} {DestinationTagName}\r\n";
                }
            }
            finally
            {
                Log.Trace("Exited ToString()");
            }
        }
    }
}
