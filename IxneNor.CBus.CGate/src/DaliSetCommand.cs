/*
 * Builds a request that sets a value at a parameter address within a session, sent as DALI SESSION
 * SET, and records success or failure from the reply.
 */
namespace IxneNor.CBus.CGate.CommandApi;

public class DaliSetCommand : CGateCommand
{
    /// <summary>
    /// Leaves all three strings null; interpolation writes a null as nothing, so the command text
    /// then has empty fields.
    /// </summary>
    public DaliSetCommand()
    {
        Log.Trace("Entered constructor");

        Log.Trace("Exited constructor");
    }

    public DaliSetCommand(string sessiondentifier, string parameteraddress, string value)
    {
        Log.Trace("Entered DaliSetCommand constructor (sessiondentifier, parameteraddress, value)");

        SessionIdentifier = sessiondentifier;
        ParameterAddress = parameteraddress;
        Value = value;

        Log.Trace("Exited DaliSetCommand constructor (sessiondentifier, parameteraddress, value)");
    }

    public string SessionIdentifier { get; set; }

    public string ParameterAddress { get; set; }

    public string Value { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);
        // Only 200 counts as success. Every other code, 120 included, is recorded as a failure
        // with that code and the server text.
        if (code == 200)
        {
            Result = CommandResult.Success;
            ErrorCode = -1;
            ErrorMessage = string.Empty;
        }
        else
        {
            Result = CommandResult.Failure;
            ErrorCode = code;
            ErrorMessage = server;
        }

        Log.Trace("Exited CheckResponse()");
    }

    public override string ToString()
    {
        Log.Trace("Entered ToString()");
        try
        {
            // Value is written without quoting or escaping.
            return $"{base.ToString()} {"DALI SESSION SET"} {SessionIdentifier} {ParameterAddress} {Value}\r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
