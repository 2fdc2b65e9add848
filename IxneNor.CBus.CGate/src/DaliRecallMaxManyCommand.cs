namespace IxneNor.CBus.CGate.CommandApi;

using System;
using IxneNor.CBus.Core.Classes;

/// <summary>
/// Sends DALI RECALL_MAX_MANY for an address and a selected address on one DALI line.
/// </summary>
public class DaliRecallMaxManyCommand : CGateCommand
{
    public DaliRecallMaxManyCommand()
    {
        Log.Trace("Entered constructor");

        Log.Trace("Exited constructor");
    }

    public DaliRecallMaxManyCommand(string address, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC)
    {
        Log.Trace("Entered DaliRecallMaxManyCommand constructor (address)");
        this.Address = address;
        // BOTH is refused as a line. The check runs only in this constructor, not in the Line
        // setter or the parameterless constructor.
        if (line == DaliConstants.DaliLine.BOTH)
        {
            throw new ArgumentOutOfRangeException(nameof(line));
        }

        this.Line = line;
        this.Mode = mode;
        this.SelectedAddress = selectedaddress;
        Log.Trace("Exited DaliRecallMaxManyCommand constructor (address)");
    }

    public DaliConstants.DaliExecMode Mode { get; set; }

    public DaliConstants.DaliLine Line { get; set; }

    public string SelectedAddress { get; set; }

    public string Address { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);
        // Success and failure follow the shared helper's rules for these codes.
        DaliCommandResponseHelper.CheckDefaultResponse(this, code, server);

        Log.Trace("Exited CheckResponse()");
    }

    public override string ToString()
    {
        Log.Trace("Entered ToString()");
        try
        {
            string modestring = this.Mode.ToString() ?? string.Empty;
            // Appending the space here keeps exactly one space between the mode name and the
            // address, as in "EXEC " plus the address.
            modestring = $"{modestring} ";
            return $"{base.ToString()} {"DALI RECALL_MAX_MANY"} {modestring}{this.Address} {(int)this.Line} {this.SelectedAddress} \r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
