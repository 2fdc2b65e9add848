/*
 * Device kinds for firmware updates. Each member's Description attribute holds its display text,
 * which can be read through System.ComponentModel.
 */
using System.ComponentModel;

namespace IxneNor.CBus.Models
{
    public enum FirmwareUpdateDeviceType
    {
        [Description("Unknown")]
        Unknown,
        [Description("eDLT")]
        Edlt,
        [Description("C-Bus DALI Gateway")]
        DaliGateway
    }
}
