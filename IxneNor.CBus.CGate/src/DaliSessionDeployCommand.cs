/*
 * Builds a DALI SESSION DEPLOY request from a session identifier, a network address, a line, a
 * deploy type and optional extra text, and sets the result from the reply code.
 */
namespace IxneNor.CBus.CGate.CommandApi;

using IxneNor.CBus.Core.Classes;

public class DaliSessionDeployCommand : CGateCommand
{
    /// <summary>
    /// Unlike the recall and wink commands, BOTH is accepted and is the default line. FULL is the
    /// default deploy type, and no extra parameters are added by default.
    /// </summary>
    public DaliSessionDeployCommand(string sessionidentifier, string networkaddress, DaliConstants.DaliLine line = DaliConstants.DaliLine.BOTH, DaliConstants.DaliDeployType type = DaliConstants.DaliDeployType.FULL, string? optionalparams = null)
    {
        Log.Trace("Entered DaliSessionDeployCommand constructor (networkaddress)");
        this.SessionIdentifier = sessionidentifier;
        this.NetworkAddress = networkaddress;
        this.ExtractLine = line;
        this.DeployType = type;
        this.OptionalParams = optionalparams;
        Log.Trace("Exited DaliSessionDeployCommand constructor (networkaddress)");
    }

    public string SessionIdentifier { get; set; }

    public DaliConstants.DaliDeployType DeployType { get; set; }

    public DaliConstants.DaliLine ExtractLine { get; set; }

    public string? OptionalParams { get; set; }

    public string NetworkAddress { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);

        // Codes of 400 and above fail, and exactly 200 succeeds. Any other code, such as 120 or
        // 201, leaves the result fields unchanged.
        if (code >= 400)
        {
            Result = CommandResult.Failure;
            ErrorCode = code;
            ErrorMessage = server;
        }
        else if (code == 200)
        {
            Result = CommandResult.Success;
            ErrorCode = -1;
            ErrorMessage = string.Empty;
        }

        Log.Trace("Exited CheckResponse()");
    }

    public override string ToString()
    {
        Log.Trace("Entered ToString()");
        try
        {
            // ExtractLine goes out as an integer and DeployType by name. A null OptionalParams
            // becomes empty, so the line still ends with its spaces and CRLF.
            return $"{base.ToString()} {"DALI SESSION DEPLOY"} {this.SessionIdentifier} {this.NetworkAddress} {(int)this.ExtractLine} {this.DeployType.ToString()} {this.OptionalParams ?? string.Empty}  \r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
