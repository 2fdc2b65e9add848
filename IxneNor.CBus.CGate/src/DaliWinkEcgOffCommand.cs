/*
 * Builds a DALI WINK_ECG_OFF request for one line of a network address with an execution mode, and
 * hands the reply to the shared DALI response helper. The only constructor requires the address
 * and the line, so every instance starts with a line other than BOTH.
 */
namespace IxneNor.CBus.CGate.CommandApi;

using System;
using IxneNor.CBus.Core.Classes;

public class DaliWinkEcgOffCommand : CGateCommand
{
    /// <summary>
    /// The default mode is EXEC, as for the recall commands.
    /// </summary>
    public DaliWinkEcgOffCommand(string networkaddress, DaliConstants.DaliLine line, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC)
    {
        Log.Trace("Entered DaliWinkEcgOnCommand constructor (networkaddress)");
        this.NetworkAddress = networkaddress;
        // BOTH is rejected here. The Line setter does not repeat the check.
        if (line == DaliConstants.DaliLine.BOTH)
        {
            throw new ArgumentOutOfRangeException(nameof(line));
        }

        this.Line = line;
        this.Mode = mode;
        Log.Trace("Exited DaliWinkEcgOnCommand constructor (networkaddress)");
    }

    public DaliConstants.DaliExecMode Mode { get; set; }

    public DaliConstants.DaliLine Line { get; set; }

    public string NetworkAddress { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);
        // The reply is judged entirely by DaliCommandResponseHelper.CheckDefaultResponse.
        DaliCommandResponseHelper.CheckDefaultResponse(this, code, server);

        Log.Trace("Exited CheckResponse()");
    }

    public override string ToString()
    {
        Log.Trace("Entered ToString()");
        try
        {
            string modestring = this.Mode.ToString() ?? string.Empty;
            // The trailing space keeps the mode name one space from NetworkAddress in the format
            // string below.
            modestring = $"{modestring} ";
            // Line is sent as its integer value, and nothing follows it but CRLF.
            return $"{base.ToString()} {"DALI WINK_ECG_OFF"} {modestring}{this.NetworkAddress} {(int)this.Line}\r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
