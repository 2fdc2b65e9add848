/*
 * Builds the list of device IDs that can be picked on a network. It asks the device service for
 * the IDs already in use there, keeps each ID from 0 to 254 that is free or is the caller's own
 * assigned ID, and puts a "<Not Assigned>" entry with value 255 at the front.
 */
using DynamicData.Binding;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Classes;

public static class IDeviceServiceExtension
{
    public static async Task<ObservableCollectionExtended<KeyValueSelectionPair>> GetAvailableDeviceIdsAsync(this IDeviceService deviceService, int networkAddress, int assignedDeviceId)
    {
        var response = await deviceService.GetAllDevicesIDAsync(networkAddress);
        var availabledeviceids = new ObservableCollectionExtended<KeyValueSelectionPair>();
        for (var indx = 0; indx < 255; indx++)
        {
            // An ID is skipped only when it is in use by another device. For example, with used
            // IDs {3, 7} and assignedDeviceId 7, only 3 is skipped. A null response leaves all 255
            // IDs in the list.
            if (response != null && response.Any(x => x == indx) && assignedDeviceId != indx)
            {
            }
            else
            {
                availabledeviceids.Add(new KeyValueSelectionPair
                {
                    SelectedValue = indx,
                    DisplayValue = $"{indx}"
                });
            }
        }
        availabledeviceids.Insert(0, new KeyValueSelectionPair
        {
            SelectedValue = 255,
            DisplayValue = "<Not Assigned>"
        });
        return availabledeviceids;
    }
}
