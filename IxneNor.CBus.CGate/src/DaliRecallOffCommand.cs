/*
 * Builds the text of a DALI RECALL_OFF request and interprets the reply. Address, Line,
 * SelectedAddress and Mode are set by the four-argument constructor or by the setters. ToString
 * turns them into one CRLF-terminated line, and CheckResponse takes the reply to that line.
 */
namespace IxneNor.CBus.CGate.CommandApi;

using System;
using IxneNor.CBus.Core.Classes;

public class DaliRecallOffCommand : CGateCommand
{
    /// <summary>
    /// Properties keep their defaults, and nothing is checked.
    /// </summary>
    public DaliRecallOffCommand()
    {
        Log.Trace("Entered constructor");

        Log.Trace("Exited constructor");
    }

    public DaliRecallOffCommand(string address, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC)
    {
        Log.Trace("Entered DaliRecallOffCommand constructor (address)");
        this.Address = address;
        // A BOTH line throws here. Setting Line afterwards or using the parameterless
        // constructor skips this check.
        if (line == DaliConstants.DaliLine.BOTH)
        {
            throw new ArgumentOutOfRangeException(nameof(line));
        }

        this.Line = line;
        this.Mode = mode;
        this.SelectedAddress = selectedaddress;
        Log.Trace("Exited DaliRecallOffCommand constructor (address)");
    }

    public DaliConstants.DaliExecMode Mode { get; set; }

    public DaliConstants.DaliLine Line { get; set; }

    public string SelectedAddress { get; set; }

    public string Address { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);
        // The result is decided by DaliCommandResponseHelper.CheckDefaultResponse, not here, so
        // changing reply handling there changes it for every command that calls it.
        DaliCommandResponseHelper.CheckDefaultResponse(this, code, server);

        Log.Trace("Exited CheckResponse()");
    }

    public override string ToString()
    {
        Log.Trace("Entered ToString()");
        try
        {
            string modestring = this.Mode.ToString() ?? string.Empty;
            // Mode is written by enum name, then one space, then the address; for example
            // "EXEC " and the address.
            modestring = $"{modestring} ";
            // Line goes out as its enum's integer value, not its name, while Mode goes out by
            // name; SelectedAddress comes last, before a trailing space and CRLF.
            return $"{base.ToString()} {"DALI RECALL_OFF"} {modestring}{this.Address} {(int)this.Line} {this.SelectedAddress} \r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
