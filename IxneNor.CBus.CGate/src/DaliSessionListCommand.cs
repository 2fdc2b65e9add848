/*
 * Builds the argument-free DALI SESSION LIST request and maps its reply code onto the result
 * fields.
 */
namespace IxneNor.CBus.CGate.CommandApi;

public class DaliSessionListCommand : CGateCommand
{
    public DaliSessionListCommand()
    {
        Log.Trace("Entered constructor");

        Log.Trace("Exited constructor");
    }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);

        // Only 200 sets success, and 120 leaves the result fields untouched, so whatever they held
        // before stays. Any other code records a failure with the code and the server text.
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
            // No properties exist, so the text is the base text followed by the command words and
            // CRLF.
            return $"{base.ToString()} {"DALI SESSION LIST"}\r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
