/*
 * Outcome of a device command. Success is 0, so it is the default value.
 */
namespace IxneNor.CBus.Models
{
    public enum DeviceResponse
    {
        Success,
        Failed,
        TimedOut,
        SerialPortNotFound
    }
}
