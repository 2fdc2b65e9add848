/*
 * Builds the text of a DALI REPLACE_BAD request, which names a network address, a line and two
 * short addresses, and interprets the reply. Values come from the four-argument constructor or the
 * setters. ToString writes them in constructor order, and CheckResponse defers to the shared DALI
 * response helper.
 */
namespace IxneNor.CBus.CGate.CommandApi;

public class DaliReplaceBadCommand : CGateCommand
{
    public DaliReplaceBadCommand()
    {
        Log.Trace("Entered DaliReplaceBadCommand constructor");

        Log.Trace("Exited DaliReplaceBadCommand constructor");
    }

    /// <summary>
    /// Line here is a plain int, so no BOTH check applies, and no short address is range-checked;
    /// any int reaches the command text.
    /// </summary>
    public DaliReplaceBadCommand(string address, int line, int existingBadShortAddress, int newReplacementShortAddress)
    {
        Log.Trace("Entered DaliReplaceBadCommand constructor (address, line, existingBadShortAddress, newReplacementShortAddress)");
        this.Address = address;
        this.Line = line;
        this.ExistingBadShortAddress = existingBadShortAddress;
        this.NewReplacementShortAddress = newReplacementShortAddress;
        Log.Trace("Exited DaliReplaceBadCommand constructor (address, line, existingBadShortAddress, newReplacementShortAddress)");
    }

    public string Address { get; set; }

    public int Line { get; set; }

    public int ExistingBadShortAddress { get; set; }

    public int NewReplacementShortAddress { get; set; }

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
            // Every number is written in decimal as given, with the existing bad short address
            // before the new one.
            return $"{base.ToString()} {"DALI REPLACE_BAD"} {this.Address} {this.Line} {this.ExistingBadShortAddress} {this.NewReplacementShortAddress}\r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
