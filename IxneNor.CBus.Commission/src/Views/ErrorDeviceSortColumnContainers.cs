/*
 * Holds an ascending and a descending sort container for device channel error rows.
 */
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// As a positional record, two instances are equal when both containers compare equal.
    /// </summary>
    internal record ErrorDeviceSortColumnContainers(
        SortContainer<BaseDeviceChannelErrorRowModel> Ascending,
        SortContainer<BaseDeviceChannelErrorRowModel> Descending
    );
}
