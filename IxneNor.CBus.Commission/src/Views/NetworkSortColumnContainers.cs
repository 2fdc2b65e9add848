/*
 * Holds an ascending and a descending sort container for network device rows.
 */
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views;

internal record NetworkSortColumnContainers(SortContainer<CBusNetworkDeviceRowModel> Ascending, SortContainer<CBusNetworkDeviceRowModel> Descending);
