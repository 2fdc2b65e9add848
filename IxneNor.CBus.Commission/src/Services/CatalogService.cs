/*
 * Loads the C-Bus device catalog and the DALI catalog from C-Gate into DynamicData caches that the
 * UI observes read-only. The C-Bus catalog arrives as XML. It is deserialized off the calling
 * thread, replaces both the device cache and the category cache, and the category filter tree is
 * rebuilt from the devices. Filter edits are held in the category objects. Apply persists them;
 * cancel and clear reset them. Each of these refreshes the category cache so observers see the
 * change. Both load methods check the connection first and throw if C-Gate is unavailable.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using DynamicData;
using System.Reactive.Linq;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.CGate;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace IxneNor.CBus.Commission.Services;

public class CatalogService : BaseDataService, ICatalogService
{
    /// <summary>
    /// Devices are keyed by their hash code, so two devices with equal hash codes occupy one slot.
    /// Categories and DALI devices are keyed by `Name`, so a later entry with the same name
    /// replaces the earlier one.
    /// </summary>
    private readonly SourceCache<CatalogDevice, int> _devicecatalogcache = new(p => p.GetHashCode());
    private readonly SourceCache<CatalogCategory, string> _categorycatalogcache = new(p => p.Name);
    private readonly SourceCache<DaliCatalogDevice, string> _dalicatalogcache = new(p => p.Name);

    /// <summary>
    /// An injected service takes precedence; with null, `CGate` falls back to the locator on first
    /// use.
    /// </summary>
    public CatalogService(Interfaces.ICGateService cgateservice = null)
    {
        Log.Trace("Entered constructor (CatalogService)");

        if (cgateservice != null)
        {
            CGate = cgateservice;
        }

        ObservableDeviceCatalogCache = _devicecatalogcache.AsObservableCache();
        ObservableCategoryCache = _categorycatalogcache.AsObservableCache();
        ObservableDALIDeviceCatalogCache = _dalicatalogcache.AsObservableCache();

        Log.Trace("Exited constructor (CatalogService)");
    }

    // DEVICE /////////////////////////////////////////////////////////////////
    public IObservableCache<CatalogDevice, int> ObservableDeviceCatalogCache { get; }

    public IObservableCache<CatalogCategory, string> ObservableCategoryCache { get; }

    /// <summary>
    /// Empty or null XML throws rather than returning an empty catalog. The caches are then left as
    /// they were, since they are only cleared on the non-empty branch.
    /// </summary>
    public async Task<CBusCatalog> LoadCBusCatalog()
    {
        Log.Trace("Entered LoadCBusCatalog");

        CheckCGateConnection();

        var xmlUnits = await CGate.GetDeviceCatalogXmlAsync();

        if (!string.IsNullOrEmpty(xmlUnits))
        {
            return await Task.Run(async () =>
            {
                var serializer = new XmlSerializer(typeof(CBusCatalog));
                using var reader = new StringReader(xmlUnits);
                var cbusCatalog = (CBusCatalog)serializer.Deserialize(reader);
                _devicecatalogcache.Clear();
                // Clearing the category cache here is what lets `LoadCategoryFilter` rebuild it,
                // because that method does nothing when the cache already holds entries.
                _categorycatalogcache.Clear();
                if (cbusCatalog != null)
                {
                    _devicecatalogcache.AddOrUpdate(cbusCatalog.CatalogDevices);

                    await Task.Run(() => LoadCategoryFilter(cbusCatalog.CatalogDevices));
                }

                Log.Trace("Exited LoadCBusCatalog");

                return cbusCatalog;
            });
        }

        Log.Trace("Exited LoadCBusCatalog");

        throw new Exception(Library.Error_DeviceCatalogEmpty);
    }

    public Task ApplyFilterChanges()
    {
        return Task.Run(() => ApplyFilter());
    }

    public Task CancelFilterChanges()
    {
        return Task.Run(() => ResetFilter(canClearAll: false));
    }

    public Task ClearFilterChanges()
    {
        return Task.Run(() => ResetFilter(canClearAll: true));
    }

    private void ApplyFilter()
    {
        Log.Trace("Entered ApplyFilter");

        // `All` is used only to visit every entry; the lambda always returns true, so iteration
        // never stops early.
        _categorycatalogcache.KeyValues.All(x =>
        {
            x.Value.PersistForFilter();
            return true;
        });

        // Category objects are changed in place, so `Refresh` is needed to push change
        // notifications to observers. The same applies in `ResetFilter`.
        _categorycatalogcache.Refresh();

        Log.Trace("Exited ApplyFilter");
    }

    /// <summary>
    /// Called with `canClearAll` false by `CancelFilterChanges` and true by `ClearFilterChanges`.
    /// Each category's `Reset` interprets the flag.
    /// </summary>
    private void ResetFilter(bool canClearAll)
    {
        Log.Trace("Entered ResetFilter");

        _categorycatalogcache.KeyValues.All(x =>
        {
            x.Value.Reset(canClearAll);
            return true;
        });

        _categorycatalogcache.Refresh();

        Log.Trace("Exited ResetFilter");
    }

    /// <summary>
    /// Hidden devices are excluded. Main categories and their subcategories are distinct and
    /// sorted. For example, devices (A,x), (A,y), (A,x) and a hidden (B,z) produce only category A
    /// with subcategories x and y.
    /// </summary>
    private void LoadCategoryFilter(List<CatalogDevice> devices)
    {
        if (_categorycatalogcache.Count == 0)
        {
            var categories = new List<CatalogCategory>();
            var deviceCategories = devices
                .Where(x => !x.HideInCatalog)
                .Select(x => x.MainCategory)
                .Distinct()
                .OrderBy(i => i);

            foreach (var deviceCategory in deviceCategories)
            {
                var deviceSubCategories = devices
                    .Where(x => !x.HideInCatalog && x.MainCategory == deviceCategory)
                    .Select(x => x.SubCategory)
                    .Distinct()
                    .OrderBy(i => i);

                categories.Add(new CatalogCategory(deviceCategory, deviceSubCategories.Select(x => new CatalogSubCategory(x))));
            }

            _categorycatalogcache.AddOrUpdate(categories);
        }
    }

    // DALI /////////////////////////////////////////////////////////////////
    public IObservableCache<DaliCatalogDevice, string> ObservableDALIDeviceCatalogCache { get; }

    /// <summary>
    /// The DALI cache is cleared before the loop. If a summary fails to deserialize partway, the
    /// cache keeps only the devices added before that point.
    /// </summary>
    public async Task LoadDALICatalog()
    {
        Log.Trace("Entered LoadDALICatalog");

        CheckCGateConnection();

        var dalidevices = await CGate.SendDaliCatalogList();

        _dalicatalogcache.Clear();

        foreach (var device in dalidevices)
        {
            // Each list item is a JSON summary. Only name, description, author and channel feature
            // types are copied into the cached device.
            var tmpDedeviceDetail = DaliJsonConvert.DeserializeObject<DaliCatalogSummaryResponse>(device);

            var tmpDevice = new DaliCatalogDevice
            {
                Name = tmpDedeviceDetail.Name,
                Description = tmpDedeviceDetail.Description,
                Author = tmpDedeviceDetail.Author,
                ChannelsFeatureTypes = tmpDedeviceDetail.ChannelsFeatureTypes,
            };

            _dalicatalogcache.AddOrUpdate(tmpDevice);
        }

        Log.Trace("Exited LoadDALICatalog");
    }
}
