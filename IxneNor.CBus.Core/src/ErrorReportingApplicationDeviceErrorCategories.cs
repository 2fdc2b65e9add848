/*
 * Holds the device categories and their error types. Constructing with true fills the full
 * built-in catalogue, and otherwise the list starts empty; the list reference never changes after
 * construction.
 */
using System.Collections.Generic;

namespace IxneNor.CBus.Core
{
    public class ErrorReportingApplicationDeviceErrorCategories
    {
        public ErrorReportingApplicationDeviceErrorCategories(bool isgenerate = false)
        {
            if (isgenerate)
            {
                DeviceTypes = DeviceWithErrorCodesFactory.LoadAllDevicesSupportedWithErrorCodes();
            }
            else
            {
                DeviceTypes = new List<DeviceErrorTypeInfo>();
            }
        }

        public List<DeviceErrorTypeInfo> DeviceTypes { get; }
    }
}
