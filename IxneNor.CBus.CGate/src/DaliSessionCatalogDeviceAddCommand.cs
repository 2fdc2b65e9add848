/*
 * Builds a DALI SESSION CATALOG_DEVICE_ADD request for a session and a line, and records success
 * or failure from the reply. Only one constructor exists, so all three values must be given up
 * front.
 */
namespace IxneNor.CBus.CGate.CommandApi;

public class DaliSessionCatalogDeviceAddCommand : CGateCommand
{
    public DaliSessionCatalogDeviceAddCommand(string sessionidentifier, int linenumber, string dalidevicecatalogtype)
    {
        Log.Trace("Entered DaliSessionCatalogDeviceAddCommand constructor (sessionidentifier, dalidevicecatalogtype)");
        this.SessionIdentifier = sessionidentifier;
        this.DaliDeviceCatalogType = dalidevicecatalogtype;
        this.LineNumber = linenumber;
        Log.Trace("Exited DaliSessionCatalogDeviceAddCommand constructor");
    }

    public string SessionIdentifier { get; set; }

    public int LineNumber { get; set; }

    public string DaliDeviceCatalogType { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");
        SplitResponse(response, out var code, out var server);
        // Only code 200 is a success, giving ErrorCode -1 and an empty message. Any other code,
        // 120 included, is a failure carrying the code and the server text.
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
            // The catalog type is written before the line number, the reverse of the constructor's
            // argument order.
            return $"{base.ToString()} {"DALI SESSION CATALOG_DEVICE_ADD"} {this.SessionIdentifier} {this.DaliDeviceCatalogType} {this.LineNumber}\r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
