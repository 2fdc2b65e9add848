/*
 * Holds an ascending and a descending sort container for project device rows.
 */
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;

namespace IxneNor.CBus.Commission.Views;

internal record ProjectSortColumnContainers(SortContainer<CBusDeviceRowModel> Ascending, SortContainer<CBusDeviceRowModel> Descending);
