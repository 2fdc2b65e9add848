/*
 * Builds the text of a DALI RECALL_OFF_MANY request and interprets the reply to it. The caller
 * supplies a network address, a single line, a selected address and an execution mode. The caller
 * then sends the ToString result and feeds the reply to CheckResponse.
 */
namespace IxneNor.CBus.CGate.CommandApi;

using System;
using IxneNor.CBus.Core.Classes;

public class DaliRecallOffManyCommand : CGateCommand
{
    /// <summary>
    /// With this constructor nothing is validated, and both string properties stay null until
    /// assigned.
    /// </summary>
    public DaliRecallOffManyCommand()
    {
        Log.Trace("Entered constructor");

        Log.Trace("Exited constructor");
    }

    public DaliRecallOffManyCommand(string address, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC)
    {
        Log.Trace("Entered DaliRecallMaxManyCommand constructor (address)");
        this.Address = address;
        // A BOTH line throws. The parameterless constructor and the Line setter bypass this
        // check.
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
        // Reply handling is delegated to DaliCommandResponseHelper.CheckDefaultResponse, so this
        // class sets no result fields of its own.
        DaliCommandResponseHelper.CheckDefaultResponse(this, code, server);

        Log.Trace("Exited CheckResponse()");
    }

    public override string ToString()
    {
        Log.Trace("Entered ToString()");
        try
        {
            string modestring = this.Mode.ToString() ?? string.Empty;
            // The mode's enum name gets a trailing space so it stays one space from the address,
            // as in "EXEC " and then the address.
            modestring = $"{modestring} ";
            // Line is cast to int, so the line's numeric value is sent. With Mode EXEC the text
            // reads the base text, DALI RECALL_OFF_MANY, EXEC, the address, that number and then
            // SelectedAddress.
            return $"{base.ToString()} {"DALI RECALL_OFF_MANY"} {modestring}{this.Address} {(int)this.Line} {this.SelectedAddress} \r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
