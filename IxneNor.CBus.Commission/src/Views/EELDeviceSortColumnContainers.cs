using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views;

/// <summary>
/// Holds the ascending and descending sort containers for EEL device rows.
/// </summary>
internal record EELDeviceSortColumnContainers(
    SortContainer<BaseDeviceEELRowModel> Ascending,
    SortContainer<BaseDeviceEELRowModel> Descending
    );
