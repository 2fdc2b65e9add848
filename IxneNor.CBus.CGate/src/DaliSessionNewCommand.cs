/*
 * Builds a DALI SESSION NEW request for a given session identifier and sets the result fields from
 * the reply code.
 */
namespace IxneNor.CBus.CGate.CommandApi;

public class DaliSessionNewCommand : CGateCommand
{
    /// <summary>
    /// Leaves SessionIdentifier null, so ToString then writes nothing after the command words but
    /// the space and CRLF.
    /// </summary>
    public DaliSessionNewCommand()
    {
        Log.Trace("Entered constructor");

        Log.Trace("Exited constructor");
    }

    public DaliSessionNewCommand(string sessiondentifier)
    {
        Log.Trace("Entered DaliSessionNewCommand constructor (sessiondentifier)");

        this.SessionIdentifier = sessiondentifier;

        Log.Trace("Exited DaliSessionNewCommand constructor (sessiondentifier)");
    }

    public string SessionIdentifier { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);

        // 200 means success with ErrorCode -1 and an empty message, and 120 changes nothing. Any
        // other code becomes a failure holding the code and the server text.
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
            // The identifier is sent exactly as stored.
            return $"{base.ToString()} {"DALI SESSION NEW"} {this.SessionIdentifier}\r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
