using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Pair the ascending and descending sort of one column in each grid of the object list manager.
/// </summary>
internal record GroupsSortColumnContainers(SortContainer<GridItemModel> Ascending, SortContainer<GridItemModel> Descending);

internal record ObjectsSortColumnContainers(SortContainer<ObjectListItemModel> Ascending, SortContainer<ObjectListItemModel> Descending);

internal record DevicesSortColumnContainers(SortContainer<ObjectListDeviceChannelModel> Ascending, SortContainer<ObjectListDeviceChannelModel> Descending);

internal record EELDevicesSortColumnContainers(SortContainer<ObjectListDeviceChannelSubChannelModel> Ascending, SortContainer<ObjectListDeviceChannelSubChannelModel> Descending);
