/*
 * Keeps a settable burden-enabled flag apart from a separate, also settable, burden-active status
 * flag.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public interface IBurdenDevice
    {
        bool IsBurdenEnabled { get; set; }
    }    
    
    public interface IBurdenDeviceStatus
    {
        bool IsBurdenActive { get; set; }
    }
}
