/*
 * Builds a DALI WINK_ECG_ON request for one line of a network address, with an execution mode, an
 * optional extra address and a timeout, and hands the reply to the shared DALI response helper.
 * The constructor checks the line and the timeout range before the values are usable.
 */
namespace IxneNor.CBus.CGate.CommandApi;

using System;
using IxneNor.CBus.Core.Classes;

public class DaliWinkEcgOnCommand : CGateCommand
{
    /// <summary>
    /// The default mode is EXEC, and the timeout defaults to 30.
    /// </summary>
    public DaliWinkEcgOnCommand(string networkaddress, DaliConstants.DaliLine line, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC, string? optionaladdress = null, int optionaltimeout = 30)
    {
        Log.Trace("Entered DaliWinkEcgOnCommand constructor (networkaddress)");
        this.NetworkAddress = networkaddress;
        // BOTH is refused here; only the constructor checks it, not the Line setter.
        if (line == DaliConstants.DaliLine.BOTH)
        {
            throw new ArgumentOutOfRangeException(nameof(line));
        }

        this.Line = line;
        this.Mode = mode;
        this.OptionalAddress = optionaladdress;
        // The timeout must lie in 0 to 255 inclusive: 0 and 255 pass, while -1 or 256 throw. The
        // OptionalTimeout setter does no such check.
        if (optionaltimeout < 0 || optionaltimeout > 255)
        {
            throw new ArgumentOutOfRangeException(nameof(optionaltimeout));
        }

        this.OptionalTimeout = optionaltimeout;
        Log.Trace("Exited DaliWinkEcgOnCommand constructor (networkaddress)");
    }

    public DaliConstants.DaliExecMode Mode { get; set; }

    public DaliConstants.DaliLine Line { get; set; }

    public string? OptionalAddress { get; set; }

    public int OptionalTimeout { get; set; }

    public string NetworkAddress { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);
        DaliCommandResponseHelper.CheckDefaultResponse(this, code, server);

        Log.Trace("Exited CheckResponse()");
    }

    public override string ToString()
    {
        Log.Trace("Entered ToString()");
        try
        {
            string modestring = this.Mode.ToString() ?? string.Empty;
            modestring = $"{modestring} ";

            // A null optional address becomes empty, which leaves two spaces between the line
            // number and the timeout, as in the line number, two spaces, then 30.
            string optionalAddress = this.OptionalAddress ?? string.Empty;

            return $"{base.ToString()} {"DALI WINK_ECG_ON"} {modestring}{this.NetworkAddress} {(int)this.Line} {optionalAddress} {this.OptionalTimeout} \r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
