using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Services;
using ReactiveUI;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// The object lists job through CBus.Commission's own view model and services (see <see cref="JobTestBase"/>): a NAC's units
/// group on network 254, its object list managed as the Properties window's object sync control opens it.
/// </summary>
public sealed class ObjectListTests : JobTestBase
{
    public ObjectListTests()
    {
        // ObjectListHelper.Instance keeps the services it finds on first use, as the program, which registers its
        // services once, has them; a test run registers new ones for every test, so the helper looks them up again.
        typeof(ObjectListHelper).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes)!.Invoke(ObjectListHelper.Instance, null);
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
        {
            await Task.Delay(50);
        }

        Assert.True(condition());
    }

    /// <summary>Assign, save, reopen: the window's check box is set on the group row, as its binding sets it.</summary>
    [Fact]
    public async Task AssignedGroupIsSavedAndListedOnReopen()
    {
        var networks = await OpenProjectWithNetworkAsync();
        // Lighting (56) is one of the applications every new network gets.
        await networks.CreateGroupAsync(254, 56, 7, "Kitchen");
        await networks.CreateGroupAsync(254, 56, 8, "Hall");
        // The controller added from the library: its PC_ part makes the units group, the controller joins it.
        var library = new LibraryViewModel(254);
        await library.Load.Execute();
        await WaitUntil(() => library.LibraryUnits.Any(u => u.CatalogNumber == "5500NAC"));
        library.SelectedCatalogDevice = library.LibraryUnits.Single(u => u.CatalogNumber == "5500NAC");
        await library.Add.Execute();
        var group = int.Parse((await Get<IDeviceService>().GetDevicesAsync(254)).Single(d => d.UnitType == "SYS_NAC").DeviceGroupId);

        // As when the explorer has shown the network: its applications and groups are in the cache, so the manager's
        // own preloads (started, not awaited) find them there.
        await networks.PreLoadCacheForNetworkAsync(254);

        var saved = new TaskCompletionSource();
        var manager = new ObjectListManagerViewModel(254, group, "NAC", () => saved.TrySetResult());
        // The constructor starts loading the list (its OID first, then busy while its entries load) without waiting.
        await manager.WhenAnyValue(x => x.IsBusy).SkipWhile(busy => !busy).FirstAsync(busy => !busy).ToTask().WaitAsync(TimeSpan.FromSeconds(10));
        await WaitUntil(() => manager.SelectedApplication?.Address == 56 && manager.GroupLists.Any(g => g.Address == 7));
        manager.GroupLists.Single(g => g.Address == 7).IsChecked = true;
        await manager.AssignApplication.Execute();
        Assert.Equal("Kitchen", Assert.Single(manager.ObjectListItems).GroupName);
        await manager.SaveObjectLists.Execute();
        await saved.Task.WaitAsync(TimeSpan.FromSeconds(10));

        var reopened = new ObjectListManagerViewModel(254, group, "NAC", () => { });
        await WaitUntil(() => reopened.ObjectListItems.Count == 1);
        var item = reopened.ObjectListItems[0];
        Assert.Equal((254, 56, 7, "Kitchen"), (item.NetworkAddress, item.ApplicationAddress, item.GroupAddress!.Value, item.GroupName));
        Assert.False(string.IsNullOrEmpty(item.OID));
        // An assigned group is no longer offered.
        await WaitUntil(() => reopened.GroupLists.Any(g => g.Address == 8));
        Assert.DoesNotContain(reopened.GroupLists, g => g.Address == 7);
    }
    /// <summary>New entries that the object search hides are saved too.</summary>
    [Fact]
    public async Task SaveWritesNewEntriesTheSearchHides()
    {
        var networks = await OpenProjectWithNetworkAsync();
        await networks.CreateGroupAsync(254, 56, 7, "Kitchen");
        await networks.CreateGroupAsync(254, 56, 8, "Hall");
        var library = new LibraryViewModel(254);
        await library.Load.Execute();
        await WaitUntil(() => library.LibraryUnits.Any(u => u.CatalogNumber == "5500NAC"));
        library.SelectedCatalogDevice = library.LibraryUnits.Single(u => u.CatalogNumber == "5500NAC");
        await library.Add.Execute();
        var group = int.Parse((await Get<IDeviceService>().GetDevicesAsync(254)).Single(d => d.UnitType == "SYS_NAC").DeviceGroupId);
        await networks.PreLoadCacheForNetworkAsync(254);

        var saved = new TaskCompletionSource();
        var manager = new ObjectListManagerViewModel(254, group, "NAC", () => saved.TrySetResult());
        await manager.WhenAnyValue(x => x.IsBusy).SkipWhile(busy => !busy).FirstAsync(busy => !busy).ToTask().WaitAsync(TimeSpan.FromSeconds(10));
        await WaitUntil(() => manager.SelectedApplication?.Address == 56 && manager.GroupLists.Count(g => g.Address is 7 or 8) == 2);
        foreach (var row in manager.GroupLists.Where(g => g.Address is 7 or 8))
        {
            row.IsChecked = true;
        }
        await manager.AssignApplication.Execute();
        manager.ObjectSearchText = "Kitchen";
        await WaitUntil(() => manager.ObjectListItems.Count == 1);
        await manager.SaveObjectLists.Execute();
        await saved.Task.WaitAsync(TimeSpan.FromSeconds(10));

        var reopened = new ObjectListManagerViewModel(254, group, "NAC", () => { });
        await WaitUntil(() => reopened.ObjectListItems.Count == 2);
    }
}
