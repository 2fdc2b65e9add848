/*
 * Builds a DALI SWAP_TWO request naming a network address, a line and two short addresses, and
 * passes the reply to the shared DALI response helper.
 */
namespace IxneNor.CBus.CGate.CommandApi;

public class DaliSwapTwoCommand : CGateCommand
{
    public DaliSwapTwoCommand()
    {
        Log.Trace("Entered DaliSwapTwoCommand constructor");

        Log.Trace("Exited DaliSwapTwoCommand constructor");
    }

    /// <summary>
    /// No argument is checked: Line is a plain int, and either short address may hold any int,
    /// including the same value twice.
    /// </summary>
    public DaliSwapTwoCommand(string address, int line, int shortaddress1, int shortaddress2)
    {
        Log.Trace("Entered DaliSwapTwoCommand constructor (address, line, shortaddress1, shortaddress2)");
        this.Address = address;
        this.Line = line;
        this.ShortAddress1 = shortaddress1;
        this.ShortAddress2 = shortaddress2;
        Log.Trace("Exited DaliSwapTwoCommand constructor (address, line, shortaddress1, shortaddress2)");
    }

    public string Address { get; set; }

    public int Line { get; set; }

    public int ShortAddress1 { get; set; }

    public int ShortAddress2 { get; set; }

    public override void CheckResponse(string response)
    {
        Log.Trace("Entered CheckResponse()");

        SplitResponse(response, out var code, out var server);
        // Result handling lives in DaliCommandResponseHelper.CheckDefaultResponse, so this class
        // sets no result field itself.
        DaliCommandResponseHelper.CheckDefaultResponse(this, code, server);

        Log.Trace("Exited CheckResponse()");
    }

    public override string ToString()
    {
        Log.Trace("Entered ToString()");
        try
        {
            // ShortAddress1 is written before ShortAddress2, both in decimal.
            return $"{base.ToString()} {"DALI SWAP_TWO"} {this.Address} {this.Line} {this.ShortAddress1} {this.ShortAddress2}\r\n";
        }
        finally
        {
            Log.Trace("Exited ToString()");
        }
    }
}
