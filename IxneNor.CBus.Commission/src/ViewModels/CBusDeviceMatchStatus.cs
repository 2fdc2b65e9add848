/*
 * Device match levels; UNKNOWN is 0, so it is the value of any unassigned field of this type.
 */
namespace IxneNor.CBus.Commission.ViewModels;

public enum CBusDeviceMatchStatus
{
    UNKNOWN,
    NONE,
    PARTIAL,
    FULL,
}
