/*
 * Builds an ID request for a unit address and identify type and reads the reply. Unlike most of
 * its neighbours it does no trace logging. Its properties have defaults, so even the parameterless
 * constructor produces a complete line.
 */
using IxneNor.CBus.Models;

namespace IxneNor.CBus.CGate.CommandApi;

public class IdCommand : CGateCommand
{
    public IdCommand()
    {
    }
    public IdCommand(string unitaddress, string identifytype)
    {
        this.UnitAddress = unitaddress;
        IdentifyType = identifytype;
    }
    /// <summary>
    /// These defaults apply whenever a constructor or setter does not replace them. The
    /// parameterless constructor therefore yields "ID  *", with an empty unit address.
    /// </summary>
    public string UnitAddress { get; set; } = string.Empty;
    public string IdentifyType { get; set; } = "*";

    public override void CheckResponse(string response)
    {
        SplitResponse(response, out int errorCode, out string errorMessage);
        // Both 300 and 827 are success and clear ErrorCode and ErrorMessage. Any other code is
        // Failure.
        switch (errorCode)
        {
            case 300: //Status report that echoes command
                this.Result = CommandResult.Success;
                this.ErrorCode = -1;
                this.ErrorMessage = string.Empty;
                break;
            case 827: // C-Bus identify command has been sent on the network successfully
                this.Result = CommandResult.Success;
                this.ErrorCode = -1;
                this.ErrorMessage = string.Empty;
                break;            
            default:
                this.Result = CommandResult.Failure;
                this.ErrorCode = errorCode;
                this.ErrorMessage = errorMessage;
                break;

        }
    }

    public override string ToString()
    {
        return $"{base.ToString()} ID {UnitAddress} {IdentifyType}\r\n";
    }


}
