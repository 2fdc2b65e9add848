/*
 * Builds a DALI SESSION LOAD request naming a session identifier and a network address, and sets
 * the result fields from the reply code. Both values are fixed at construction but stay writable
 * through their setters.
 */
namespace IxneNor.CBus.CGate.CommandApi;

public class DaliSessionLoadCommand : CGateCommand
{
    public DaliSessionLoadCommand(string sessiondentifier, string networkaddress)
    {
        Log.Trace("Entered DaliSessionLoadCommand constructor (sessiondentifier, networkaddress)");
        this.SessionIdentifier = sessiondentifier;
        this.NetworkAddress = networkaddress;
        Log.Trace("Exited DaliSessionLoadCommand constructor (sessiondentifier, networkaddress)");
    }

    public string SessionIdentifier { get; set; }

    public string NetworkAddress { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);

        // For example, a 200 reply gives Success with ErrorCode -1, while a 404 reply goes to the
        // default branch and gives Failure with ErrorCode 404.
        switch (code)
        {
            case 200:
                Result = CommandResult.Success;
                ErrorCode = -1;
                ErrorMessage = string.Empty;
                break;
            // A 120 reply sets nothing, so the result fields keep their earlier values.
            case 120:
                break;
            // 501 is an error reply: failure, with the reply code and the server message.
            case 501:
                Result = CommandResult.Failure;
                ErrorCode = code;
                ErrorMessage = server;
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
            // The identifier comes before the network address, with a single space between them.
            return $"{base.ToString()} {"DALI SESSION LOAD"} {this.SessionIdentifier} {this.NetworkAddress}\r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
