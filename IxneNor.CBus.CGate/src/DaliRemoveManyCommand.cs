/*
 * Builds the text of a DALI REMOVE_MANY request for one line of a network address and interprets
 * the reply. ToString lays the values out in a fixed order, and CheckResponse hands the reply code
 * and server text to the shared DALI response helper.
 */
namespace IxneNor.CBus.CGate.CommandApi;

using System;
using IxneNor.CBus.Core.Classes;

public class DaliRemoveManyCommand : CGateCommand
{
    /// <summary>
    /// All properties stay at their defaults, and no line check runs.
    /// </summary>
    public DaliRemoveManyCommand()
    {
        Log.Trace("Entered constructor");

        Log.Trace("Exited constructor");
    }

    public DaliRemoveManyCommand(string address, DaliConstants.DaliLine line, string selectedaddress, DaliConstants.DaliExecMode mode = DaliConstants.DaliExecMode.EXEC)
    {
        Log.Trace("Entered DaliRemoveManyCommand constructor (address)");
        this.Address = address;
        // BOTH is rejected as a line. The parameterless constructor and the Line setter do not
        // run this check.
        if (line == DaliConstants.DaliLine.BOTH)
        {
            throw new ArgumentOutOfRangeException(nameof(line));
        }

        this.Line = line;
        this.Mode = mode;
        this.SelectedAddress = selectedaddress;
        Log.Trace("Exited DaliRemoveManyCommand constructor (address)");
    }

    public DaliConstants.DaliExecMode Mode { get; set; }

    public DaliConstants.DaliLine Line { get; set; }

    public string SelectedAddress { get; set; }

    public string Address { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);
        // The outcome is set by DaliCommandResponseHelper.CheckDefaultResponse, so this class
        // assigns no result field itself.
        DaliCommandResponseHelper.CheckDefaultResponse(this, code, server);

        Log.Trace("Exited CheckResponse()");
    }

    public override string ToString()
    {
        Log.Trace("Entered ToString()");
        try
        {
            string modestring = this.Mode.ToString() ?? string.Empty;
            // The space added after the mode name is what separates it from Address in the format
            // string below.
            modestring = $"{modestring} ";
            // Unlike the recall commands, no space comes between SelectedAddress and CRLF here;
            // the line ends right after the selected address.
            return $"{base.ToString()} {"DALI REMOVE_MANY"} {modestring}{this.Address} {(int)this.Line} {this.SelectedAddress}\r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
