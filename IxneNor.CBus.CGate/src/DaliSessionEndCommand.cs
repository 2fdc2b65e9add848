/*
 * Builds a DALI SESSION END request for one session identifier and maps the reply code onto
 * Result, ErrorCode and ErrorMessage.
 */
namespace IxneNor.CBus.CGate.CommandApi;

public class DaliSessionEndCommand : CGateCommand
{
    public DaliSessionEndCommand(string sessiondentifier)
    {
        Log.Trace("Entered DaliSessionEndCommand constructor (sessiondentifier)");
        this.SessionIdentifier = sessiondentifier;
        Log.Trace("Exited DaliSessionEndCommand constructor (sessiondentifier)");
    }

    public string SessionIdentifier { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);

        // 200 marks success with ErrorCode -1, and 120 leaves the result fields as they were.
        // Every other code is a failure carrying the code and the server text.
        switch (code)
        {
            case 200:
                Result = CommandResult.Success;
                ErrorCode = -1;
                ErrorMessage = string.Empty;
                break;
            case 120:
                break;
            default:
                Result = CommandResult.Failure;
                ErrorCode = code;
                ErrorMessage = server;
                break;
        }

        Log.Trace("Exited CheckResponse()");
    }

    public override string ToString()
    {
        Log.Trace("Entered ToString()");
        try
        {
            // The identifier is the only argument, and a null value is written as nothing.
            return $"{base.ToString()} {"DALI SESSION END"} {this.SessionIdentifier}\r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
