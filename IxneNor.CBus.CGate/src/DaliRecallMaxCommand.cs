/*
 * Builds the text of a DALI RECALL_MAX request and interprets the reply to it. A caller fills
 * Address, Line, SelectedAddress and Mode, either through the four-argument constructor or through
 * the setters. The caller then sends the string from ToString and passes the reply to
 * CheckResponse. Judging the reply is left to DaliCommandResponseHelper.CheckDefaultResponse,
 * which other DALI commands here also call.
 */
namespace IxneNor.CBus.CGate.CommandApi;

using System;
using IxneNor.CBus.Core.Classes;

public class DaliRecallMaxCommand : CGateCommand
{
    /// <summary>
    /// Leaves every property at its default, so Address and SelectedAddress stay null until set,
    /// and ToString then writes nothing in their places.
    /// </summary>
    public DaliRecallMaxCommand()
    {
        Log.Trace("Entered constructor");

        Log.Trace("Exited constructor");
    }

    public DaliRecallMaxCommand(string address, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC)
    {
        Log.Trace("Entered DaliRecallMaxCommand constructor (address)");
        this.Address = address;
        // BOTH is rejected here. The parameterless constructor and the Line setter do not
        // repeat this check.
        if (line == DaliConstants.DaliLine.BOTH)
        {
            throw new ArgumentOutOfRangeException(nameof(line));
        }

        this.Line = line;
        this.Mode = mode;
        this.SelectedAddress = selectedaddress;
        Log.Trace("Exited DaliRecallMaxCommand constructor (address)");
    }

    public DaliConstants.DaliExecMode Mode { get; set; }

    public DaliConstants.DaliLine Line { get; set; }

    public string SelectedAddress { get; set; }

    public string Address { get; set; }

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
            // The trailing space separates the mode name from the address. By default the line
            // reads "EXEC " followed by the address.
            modestring = $"{modestring} ";
            // Fields go out in the order mode, Address, Line as its integer value, then
            // SelectedAddress, ending with a space and CRLF.
            return $"{base.ToString()} {"DALI RECALL_MAX"} {modestring}{this.Address} {(int)this.Line} {this.SelectedAddress} \r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
