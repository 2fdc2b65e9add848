/*
 * Builds a DALI SESSION CATALOG_DEVICE_REMOVE request from SessionName and SessionOid, and maps
 * the reply code onto the result fields.
 */
namespace IxneNor.CBus.CGate.CommandApi;

public class DaliSessionCatalogDeviceRemoveCommand : CGateCommand
{
    public DaliSessionCatalogDeviceRemoveCommand(string sessionname, string sessionoid)
    {
        Log.Trace("Entered DaliSessionCatalogDeviceRemoveCommand constructor (sessionname, sessionoid)");
        this.SessionName = sessionname;
        this.SessionOid = sessionoid;
        Log.Trace("Exited DaliSessionCatalogDeviceRemoveCommand constructor");
    }

    public string SessionName { get; set; }

    public string SessionOid { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);

        // The reply code picks one of three outcomes: 200 sets success, 120 changes nothing, and
        // any other code sets failure.
        switch (code)
        {
            case 200:
                Result = CommandResult.Success;
                ErrorCode = -1;
                ErrorMessage = string.Empty;
                break;
            // For 120, Result, ErrorCode and ErrorMessage keep whatever values they already had.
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
            // Both values are written as given, the name before SessionOid, with no check for null
            // or spaces.
            return $"{base.ToString()} {"DALI SESSION CATALOG_DEVICE_REMOVE"} {this.SessionName} {this.SessionOid}\r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
