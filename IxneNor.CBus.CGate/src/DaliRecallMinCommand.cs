namespace IxneNor.CBus.CGate.CommandApi;

using System;
using IxneNor.CBus.Core.Classes;

/// <summary>
/// Sends DALI RECALL_MIN for an address and a selected address on one DALI line.
/// </summary>
public class DaliRecallMinCommand : CGateCommand
{
    public DaliRecallMinCommand()
    {
        Log.Trace("Entered constructor");

        Log.Trace("Exited constructor");
    }

    public DaliRecallMinCommand(string address, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC)
    {
        Log.Trace("Entered DaliRecallMinCommand constructor (address)");
        this.Address = address;
        // BOTH is rejected as a line. Only this constructor checks it, not the Line setter or
        // the parameterless constructor.
        if (line == DaliConstants.DaliLine.BOTH)
        {
            throw new ArgumentOutOfRangeException(nameof(line));
        }

        this.Line = line;
        this.Mode = mode;
        this.SelectedAddress = selectedaddress;
        Log.Trace("Exited DaliRecallMinCommand constructor (address)");
    }

    public DaliConstants.DaliExecMode Mode { get; set; }

    public DaliConstants.DaliLine Line { get; set; }

    public string SelectedAddress { get; set; }

    public string Address { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);
        // Which reply codes mean success is decided by the shared helper.
        DaliCommandResponseHelper.CheckDefaultResponse(this, code, server);

        Log.Trace("Exited CheckResponse()");
    }

    public override string ToString()
    {
        Log.Trace("Entered ToString()");
        try
        {
            string modestring = this.Mode.ToString() ?? string.Empty;
            // The added space puts one space between the mode name and the address, such as
            // "EXEC " and then the address.
            modestring = $"{modestring} ";
            return $"{base.ToString()} {"DALI RECALL_MIN"} {modestring}{this.Address} {(int)this.Line} {this.SelectedAddress} \r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
