/*
 * Formats a NET CHECKUNIT request for a network and a set of units and checks the reply. Property
 * defaults let the parameterless constructor produce a usable line without tracing.
 */
using IxneNor.CBus.Models;

namespace IxneNor.CBus.CGate.CommandApi;

public class NetCheckUnitCommand : CGateCommand
{
    public NetCheckUnitCommand()
    {
    }
    public NetCheckUnitCommand(int networkaddress, string unitaddresses)
            : base()
    {
        this.NetworkAddress = networkaddress;
        this.UnitAddresses = unitaddresses;
    }
    /// <summary>
    /// With both defaults, the output is "NET CHECKUNIT 254 *" after the base prefix.
    /// </summary>
    public int NetworkAddress { get; set; } = 254;

    public string UnitAddresses { get; set; } = "*";

    public override void CheckResponse(string response)
    {
        SplitResponse(response, out int errorCode, out string errorMessage);
        // Only 120 counts as success. Every other code is Failure, with the reply's code and
        // message kept.
        switch (errorCode)
        {
            case 120:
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
        return $"{base.ToString()} NET CHECKUNIT {NetworkAddress} {UnitAddresses}\r\n";
    }
}
