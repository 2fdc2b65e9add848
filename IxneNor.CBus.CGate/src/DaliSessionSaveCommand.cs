/*
 * Builds a DALI SESSION SAVE request for a session identifier and a network address, and turns the
 * reply code into Result, ErrorCode and ErrorMessage.
 */
namespace IxneNor.CBus.CGate.CommandApi;

public class DaliSessionSaveCommand : CGateCommand
{
    public DaliSessionSaveCommand(string sessiondentifier, string networkaddress)
    {
        Log.Trace("Entered DaliSessionSaveCommand constructor (sessiondentifier, networkaddress)");
        this.SessionIdentifier = sessiondentifier;
        this.NetworkAddress = networkaddress;
        Log.Trace("Exited DaliSessionSaveCommand constructor (sessiondentifier, networkaddress)");
    }

    public string SessionIdentifier { get; set; }

    public string NetworkAddress { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);

        // Any code other than 200 or 120 is a failure; for example, 500 gives Failure with
        // ErrorCode 500 and the server text as the message.
        switch (code)
        {
            case 200:
                Result = CommandResult.Success;
                ErrorCode = -1;
                ErrorMessage = string.Empty;
                break;
            // A 120 reply leaves the result fields as they were.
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
            // The identifier precedes the network address, matching the constructor's argument
            // order.
            return $"{base.ToString()} {"DALI SESSION SAVE"} {this.SessionIdentifier} {this.NetworkAddress}\r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
