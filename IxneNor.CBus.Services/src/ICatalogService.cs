/*
 * Declares catalog access: catalog devices cached by int key, categories and DALI catalog devices
 * cached by string key, async catalog loading, and async cancel, clear or apply of filter changes.
 */
using System.Threading.Tasks;
using DynamicData;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Services
{
    public interface ICatalogService
    {
        IObservableCache<CatalogDevice, int> ObservableDeviceCatalogCache { get; }
        IObservableCache<CatalogCategory, string> ObservableCategoryCache { get; }
        Task<CBusCatalog> LoadCBusCatalog();
        Task CancelFilterChanges();
        Task ClearFilterChanges();
        Task ApplyFilterChanges();
        IObservableCache<DaliCatalogDevice, string> ObservableDALIDeviceCatalogCache { get; }
        System.Threading.Tasks.Task LoadDALICatalog();
    }
}
