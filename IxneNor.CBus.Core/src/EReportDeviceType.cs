/// <summary>
/// The device type field indicate what type of device is reporting the error. More information on these device types can be found in section 11.
/// </summary>
namespace IxneNor.CBus.Core
{
    /// <summary>
    /// The literals mix decimal and hex. For example, TE_Dimmer 0x344 is 836, which sits between
    /// LE_Dimmer 832 and Digital_Dimmer 0x34c (844).
    /// </summary>
    public enum EReportDeviceType
    {
        Not_Defined = 0x0,
        Key_unit = 320,
        Telecommand_and_Remote_Entry = 324,
        Temperature_Sensor = 328,
        PSU = 576,
        BMS_Reporting = 704,
        LE_Dimmer = 832,
        TE_Dimmer = 0x344,
        Digital_Dimmer = 0x34c,
        Relay = 848,
        PWM_Or_LED_Dimmer = 0x358,
        Sinewave_Dimmer = 0x35c,
        DALI_Or_DSI = 0x368,
        Modular_Dimmer = 0x36c,
        Universal_Dimmer = 0x374,
        Device_Controller = 0x378,
        AC_System = 960
    }
}
