using System.Reactive.Linq;
using System.Reflection;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Services;
using Xunit;

namespace CBus.Tests;

/// <summary>
/// The object lists job through 005's own view model and services (see <see cref="JobTestBase"/>): a NAC's units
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

    [Fact]
    public async Task AssignedGroupIsSavedAndListedOnReopen()
    {
        var networks = await OpenProjectWithNetworkAsync();
        // Lighting (56) is one of the applications every new network gets.
        await networks.CreateGroupAsync(254, 56, 7, "Kitchen");
        await networks.CreateGroupAsync(254, 56, 8, "Hall");
        // A NAC as the library adds it: its interface part (PC_…) makes the units group, the controller joins it.
        var catalog = Get<ICatalogService>();
        await catalog.LoadCBusCatalog();
        var nac = catalog.ObservableDeviceCatalogCache.Items.Where(d => d.UnitType is "PC_CNICD" or "SYS_NAC").OrderBy(d => d.UnitType).ToList();
        await Get<IDeviceService>().AddNACDevices(254, nac);

        var saved = new TaskCompletionSource();
        var manager = new ObjectListManagerViewModel(254, 0, "NAC", () => saved.TrySetResult());
        await WaitUntil(() => manager.SelectedApplication?.Address == 56 && manager.GroupLists.Any(g => g.Address == 7) && !manager.IsBusy);
        manager.GroupLists.Single(g => g.Address == 7).IsChecked = true;
        await manager.AssignApplication.Execute();
        Assert.Equal("Kitchen", Assert.Single(manager.ObjectListItems).GroupName);
        await manager.SaveObjectLists.Execute();
        await saved.Task.WaitAsync(TimeSpan.FromSeconds(10));

        var reopened = new ObjectListManagerViewModel(254, 0, "NAC", () => { });
        await WaitUntil(() => reopened.ObjectListItems.Count == 1);
        var item = reopened.ObjectListItems[0];
        Assert.Equal((254, 56, 7, "Kitchen"), (item.NetworkAddress, item.ApplicationAddress, item.GroupAddress!.Value, item.GroupName));
        Assert.False(string.IsNullOrEmpty(item.OID));
        // An assigned group is no longer offered.
        await WaitUntil(() => reopened.GroupLists.Any(g => g.Address == 8));
        Assert.DoesNotContain(reopened.GroupLists, g => g.Address == 7);
    }
}
