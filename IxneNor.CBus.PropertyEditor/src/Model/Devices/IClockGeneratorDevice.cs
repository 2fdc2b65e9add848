/*
 * Pairs a settable clock-generation flag with a status interface whose IsClockActive is a string,
 * not a bool.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public interface IClockGeneratorDevice
    {
        bool IsClockGenerationEnabled { get; set; }
    }

    public interface IClockGeneratorDeviceStatus
    {
        string IsClockActive { get; set; }
    }
}
