/*
 * Each record pairs an ascending and a descending sort container for one row model type, with
 * value equality.
 */
namespace IxneNor.CBus.Commission.Views
{
    using Classes;

    using ViewModels;

    /// <summary>
    /// Sort pair for DaliDeviceRowModel rows.
    /// </summary>
    internal record DaliProjectSortColumnContainers(
        SortContainer<DaliDeviceRowModel> Ascending,
        SortContainer<DaliDeviceRowModel> Descending);

    /// <summary>
    /// Sort pair for DaliNetworkDeviceRowModel rows.
    /// </summary>
    internal record DaliNetworkSortColumnContainers(
        SortContainer<DaliNetworkDeviceRowModel> Ascending,
        SortContainer<DaliNetworkDeviceRowModel> Descending);
}
