/*
 * Builds the sort options for the two device lists of a DALI line view model, one for project
 * devices and one for devices found on the network, and exposes the model's bindable state and
 * commands. Each option is a SortContainer that pairs a label from the Networks resources with a
 * DynamicData comparer and holds a reference to the SortParameterData collection it is added to.
 * The ten fixed options per list are stored in named properties. The sixteen per-group option
 * pairs are made with expression trees: a compiled getter reads a DaliGroupN property by name, and
 * a compiled setter stores each container into a property whose name is also built as a string.
 * Because those names are resolved at run time, renaming a group property makes
 * Expression.Property throw an ArgumentException when the options are built, not when the code
 * compiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.ViewModels;

public partial class DaliLineViewModel : BaseViewModel
{
    /// <summary>
    /// Requires ProjectDevicesSortParameters to be assigned first, because every container receives
    /// it and Add is called on it. The group options are added inside the loop before the fixed
    /// options, so all 32 group entries come before the ten fixed ones, giving 42 entries in all.
    /// </summary>
    private void ConfigureProjectDevicesSortParameters()
    {
        // Every container takes the owning collection, a display label and a comparer keyed on one
        // row property. Ascending and descending versions of a key are separate containers.
        ProjectAddressAscending = new SortContainer<DaliDeviceRowModel>(
            ProjectDevicesSortParameters,
            Networks.Dali_Sort_ShortAddressAscending,
            SortExpressionComparer<DaliDeviceRowModel>
                .Ascending(m => m.ShortAddress));

        ProjectAddressDescending = new SortContainer<DaliDeviceRowModel>(
            ProjectDevicesSortParameters,
            Networks.Dali_Sort_ShortAddressDescending,
            SortExpressionComparer<DaliDeviceRowModel>
                .Descending(m => m.ShortAddress));

        ProjectObjectIdAscending = new SortContainer<DaliDeviceRowModel>(
            ProjectDevicesSortParameters,
            Networks.Dali_Sort_ObjectIdAscending,
            SortExpressionComparer<DaliDeviceRowModel>
                .Ascending(m => m.ObjectId));

        ProjectObjectIdDescending = new SortContainer<DaliDeviceRowModel>(
            ProjectDevicesSortParameters,
            Networks.Dali_Sort_ObjectIdDescending,
            SortExpressionComparer<DaliDeviceRowModel>
                .Descending(m => m.ObjectId));

        ProjectNameAscending = new SortContainer<DaliDeviceRowModel>(
            ProjectDevicesSortParameters,
            Networks.Dali_Sort_NameAscending,
            SortExpressionComparer<DaliDeviceRowModel>
                .Ascending(m => m.Name));

        ProjectNameDescending = new SortContainer<DaliDeviceRowModel>(
            ProjectDevicesSortParameters,
            Networks.Dali_Sort_NameDescending,
            SortExpressionComparer<DaliDeviceRowModel>
                .Descending(m => m.Name));

        ProjectDeviceTypesAscending = new SortContainer<DaliDeviceRowModel>(
            ProjectDevicesSortParameters,
            Networks.Dali_Sort_DeviceTypesAscending,
            SortExpressionComparer<DaliDeviceRowModel>
                .Ascending(m => m.DeviceType));

        ProjectDeviceTypesDescending = new SortContainer<DaliDeviceRowModel>(
            ProjectDevicesSortParameters,
            Networks.Dali_Sort_DeviceTypesDescending,
            SortExpressionComparer<DaliDeviceRowModel>
                .Descending(m => m.DeviceType));

        ProjectExistsOnNetworkAscending = new SortContainer<DaliDeviceRowModel>(
            ProjectDevicesSortParameters,
            Networks.Dali_Sort_ExistsOnNetworkAscending,
            SortExpressionComparer<DaliDeviceRowModel>
                .Ascending(m => m.ExistsOnNetwork));

        ProjectExistsOnNetworkDescending = new SortContainer<DaliDeviceRowModel>(
            ProjectDevicesSortParameters,
            Networks.Dali_Sort_ExistsOnNetworkDescending,
            SortExpressionComparer<DaliDeviceRowModel>
                .Descending(m => m.ExistsOnNetwork));

        // Runs for groups 1 through 16 inclusive. Each call adds an ascending and a descending
        // container, so the collection ends up ordered group 1 ascending, group 1 descending,
        // group 2 ascending, and so on.
        for (var i = 1; i <= 16; i++)
        {
            CreateAndAddProjectDaliGroupSortParamters(i);
        }

        // These fixed options are added after the group loop, so in the collection they follow the
        // group entries.
        ProjectDevicesSortParameters.Add(ProjectAddressAscending);
        ProjectDevicesSortParameters.Add(ProjectAddressDescending);
        ProjectDevicesSortParameters.Add(ProjectObjectIdAscending);
        ProjectDevicesSortParameters.Add(ProjectObjectIdDescending);
        ProjectDevicesSortParameters.Add(ProjectNameAscending);
        ProjectDevicesSortParameters.Add(ProjectNameDescending);
        ProjectDevicesSortParameters.Add(ProjectDeviceTypesAscending);
        ProjectDevicesSortParameters.Add(ProjectDeviceTypesDescending);
        ProjectDevicesSortParameters.Add(ProjectExistsOnNetworkAscending);
        ProjectDevicesSortParameters.Add(ProjectExistsOnNetworkDescending);

        // The default is chosen only after every option has been added, so the short address
        // ascending sort is the one in effect at start.
        ProjectDevicesSortParameters.SelectedItem = ProjectAddressAscending;
    }

    /// <summary>
    /// For a group number such as 3, reads DaliGroup3 on each row and stores the two new containers
    /// into ProjectDaliGroup3Ascending and ProjectDaliGroup3Descending on this view model.
    /// </summary>
    private void CreateAndAddProjectDaliGroupSortParamters(
        int daliGroupNum)
    {
        var daliGroupProperty =
            $"DaliGroup{daliGroupNum}";
        var ascendingProperty =
            $"ProjectDaliGroup{daliGroupNum}Ascending";
        var descendingProperty =
            $"ProjectDaliGroup{daliGroupNum}Descending";

        // Builds m => m.DaliGroupN. The lambda is typed to return bool, so the named property must
        // exist on DaliDeviceRowModel and be bool, or Expression.Property or Expression.Lambda
        // throws.
        var m =
            Expression.Parameter(
                typeof(DaliDeviceRowModel),
                "m");
        var mProperty =
            Expression.Property(m, daliGroupProperty);
        var mGroupLambda =
            Expression.Lambda<Func<DaliDeviceRowModel, bool>>(
                mProperty,
                m);

        // Compiled once per group and captured by both comparers, so each comparison is a plain
        // delegate call and does not look the property up again.
        var sysExpr = mGroupLambda.Compile();

        // Channel rows use their own flag. Rows with children use Min over the children, and since
        // false sorts before true, the key is true only when every child is in the group. For
        // children with flags {true, false} the key is false. Min throws InvalidOperationException
        // on a row with no children, and any other device type throws NotImplementedException once
        // a sort runs.
        var anyGroupAscending =
            new SortContainer<DaliDeviceRowModel>(
                ProjectDevicesSortParameters,
                string.Format(
                    Networks.Dali_Sort_DaliGroupAscending,
                    daliGroupNum),
                SortExpressionComparer<DaliDeviceRowModel>
                    .Ascending(m =>
                        m.DeviceType switch
                        {
                            DaliProjectDeviceType.SingleChannel =>
                                sysExpr(m),

                            DaliProjectDeviceType.MultiChannel =>
                                sysExpr(m),

                            DaliProjectDeviceType.SingleDeviceWithChannel =>
                                m.Children.Min(c => sysExpr(c)),

                            DaliProjectDeviceType.MultiDevice =>
                                m.Children.Min(c => sysExpr(c)),

                            _ =>
                                throw new NotImplementedException()
                        }
                    ));

        // Uses Max over the children, so a parent row counts as in the group when any child is.
        // For the same children {true, false} this key is true while the ascending key is false,
        // so the two directions are not exact reverses of each other for parent rows.
        var anyGroupDescending =
            new SortContainer<DaliDeviceRowModel>(
                ProjectDevicesSortParameters,
                string.Format(
                    Networks.Dali_Sort_DaliGroupDescending,
                    daliGroupNum),
                SortExpressionComparer<DaliDeviceRowModel>
                    .Descending(m =>
                        m.DeviceType switch
                        {
                            DaliProjectDeviceType.SingleChannel =>
                                sysExpr(m),

                            DaliProjectDeviceType.MultiChannel =>
                                sysExpr(m),

                            DaliProjectDeviceType.SingleDeviceWithChannel =>
                                m.Children.Max(c => sysExpr(c)),

                            DaliProjectDeviceType.MultiDevice =>
                                m.Children.Max(c => sysExpr(c)),

                            _ =>
                                throw new NotImplementedException()
                        }
                    ));

        // Builds vm => vm.ProjectDaliGroupNAscending = container. The named property must exist on
        // DaliLineViewModel and be writable, or building the assignment throws.
        var vm =
            Expression.Parameter(
                typeof(DaliLineViewModel),
                "vm");

        // Expression.Constant embeds the container already created above, so the property receives
        // the same instance that is added to the collection below.
        var ascendingConst =
            Expression.Constant(
                anyGroupAscending);
        var ascendingMember =
            Expression.Property(vm, ascendingProperty);
        var ascendingAssign =
            Expression.Assign(ascendingMember, ascendingConst);
        var ascendingLambda =
            Expression.Lambda<Action<DaliLineViewModel>>(
                ascendingAssign,
                vm);

        var descendingConst =
            Expression.Constant(
                anyGroupDescending);
        var descendingMember =
            Expression.Property(vm, descendingProperty);
        var descendingAssign =
            Expression.Assign(descendingMember, descendingConst);
        var descendingLambda =
            Expression.Lambda<Action<DaliLineViewModel>>(
                descendingAssign,
                vm);

        var ascendingAction =
            ascendingLambda.Compile();
        var descendingAction =
            descendingLambda.Compile();

        // Both compiled setters run on this instance before the containers are added, so the group
        // properties are populated by the time the collection contains the options.
        ascendingAction(this);
        descendingAction(this);

        ProjectDevicesSortParameters.Add(anyGroupAscending);
        ProjectDevicesSortParameters.Add(anyGroupDescending);
    }

    /// <summary>
    /// Follows the same pattern as the project list, but uses fault status and ExistsInProject, and
    /// it has no name option. It requires NetworkDevicesSortParameters to be assigned first, and it
    /// also yields 32 group entries followed by ten fixed ones.
    /// </summary>
    public void ConfigureNetworkDevicesSortParameters()
    {
        NetworkAddressAscending = new SortContainer<DaliNetworkDeviceRowModel>(
            NetworkDevicesSortParameters,
            Networks.Dali_Sort_ShortAddressAscending,
            SortExpressionComparer<DaliNetworkDeviceRowModel>
                .Ascending(m => m.ShortAddress));

        NetworkAddressDescending = new SortContainer<DaliNetworkDeviceRowModel>(
            NetworkDevicesSortParameters,
            Networks.Dali_Sort_ShortAddressDescending,
            SortExpressionComparer<DaliNetworkDeviceRowModel>
                .Descending(m => m.ShortAddress));

        NetworkObjectIdAscending = new SortContainer<DaliNetworkDeviceRowModel>(
            NetworkDevicesSortParameters,
            Networks.Dali_Sort_ObjectIdAscending,
            SortExpressionComparer<DaliNetworkDeviceRowModel>
                .Ascending(m => m.ObjectId));

        NetworkObjectIdDescending = new SortContainer<DaliNetworkDeviceRowModel>(
            NetworkDevicesSortParameters,
            Networks.Dali_Sort_ObjectIdDescending,
            SortExpressionComparer<DaliNetworkDeviceRowModel>
                .Descending(m => m.ObjectId));

        NetworkFaultAscending = new SortContainer<DaliNetworkDeviceRowModel>(
            NetworkDevicesSortParameters,
            Networks.Dali_Sort_FaultAscending,
            SortExpressionComparer<DaliNetworkDeviceRowModel>
                .Ascending(m => m.FaultStatus));

        NetworkFaultDescending = new SortContainer<DaliNetworkDeviceRowModel>(
            NetworkDevicesSortParameters,
            Networks.Dali_Sort_FaultDescending,
            SortExpressionComparer<DaliNetworkDeviceRowModel>
                .Descending(m => m.FaultStatus));

        NetworkDeviceTypesAscending = new SortContainer<DaliNetworkDeviceRowModel>(
            NetworkDevicesSortParameters,
            Networks.Dali_Sort_DeviceTypesAscending,
            SortExpressionComparer<DaliNetworkDeviceRowModel>
                .Ascending(m => m.DeviceType));

        NetworkDeviceTypesDescending = new SortContainer<DaliNetworkDeviceRowModel>(
            NetworkDevicesSortParameters,
            Networks.Dali_Sort_DeviceTypesDescending,
            SortExpressionComparer<DaliNetworkDeviceRowModel>
                .Descending(m => m.DeviceType));

        NetworkExistsInProjectAscending = new SortContainer<DaliNetworkDeviceRowModel>(
            NetworkDevicesSortParameters,
            Networks.Dali_Sort_ExistsInProjectAscending,
            SortExpressionComparer<DaliNetworkDeviceRowModel>
                .Ascending(m => m.ExistsInProject));

        NetworkExistsInProjectDescending = new SortContainer<DaliNetworkDeviceRowModel>(
            NetworkDevicesSortParameters,
            Networks.Dali_Sort_ExistsInProjectDescending,
            SortExpressionComparer<DaliNetworkDeviceRowModel>
                .Descending(m => m.ExistsInProject));

        // Covers groups 1 through 16. Each call adds an ascending and a descending container ahead
        // of the fixed options.
        for (var i = 1; i <= 16; i++)
        {
            CreateAndAddNetworkDaliGroupSortParamters(i);
        }

        NetworkDevicesSortParameters.Add(NetworkAddressAscending);
        NetworkDevicesSortParameters.Add(NetworkAddressDescending);
        NetworkDevicesSortParameters.Add(NetworkObjectIdAscending);
        NetworkDevicesSortParameters.Add(NetworkObjectIdDescending);
        NetworkDevicesSortParameters.Add(NetworkFaultAscending);
        NetworkDevicesSortParameters.Add(NetworkFaultDescending);
        NetworkDevicesSortParameters.Add(NetworkDeviceTypesAscending);
        NetworkDevicesSortParameters.Add(NetworkDeviceTypesDescending);
        NetworkDevicesSortParameters.Add(NetworkExistsInProjectAscending);
        NetworkDevicesSortParameters.Add(NetworkExistsInProjectDescending);

        // The default sort, short address ascending, is selected only after all options are in the
        // collection.
        NetworkDevicesSortParameters.SelectedItem = NetworkAddressAscending;
    }

    /// <summary>
    /// Mirrors the project group builder, but reads DaliGroupN on DaliNetworkDeviceRowModel and
    /// writes NetworkDaliGroupNAscending and NetworkDaliGroupNDescending.
    /// </summary>
    private void CreateAndAddNetworkDaliGroupSortParamters(
        int daliGroupNum)
    {
        var daliGroupProperty =
            $"DaliGroup{daliGroupNum}";
        var ascendingProperty =
            $"NetworkDaliGroup{daliGroupNum}Ascending";
        var descendingProperty =
            $"NetworkDaliGroup{daliGroupNum}Descending";

        var m =
            Expression.Parameter(
                typeof(DaliNetworkDeviceRowModel),
                "m");
        // The property must exist on DaliNetworkDeviceRowModel and be bool, or building the lambda
        // throws.
        var mProperty =
            Expression.Property(m, daliGroupProperty);
        var mGroupLambda =
            Expression.Lambda<Func<DaliNetworkDeviceRowModel, bool>>(
                mProperty,
                m);

        // Compiled once per group and shared by both comparers.
        var sysExpr = mGroupLambda.Compile();

        // Network rows are sorted on their own group flag alone, with no handling for child rows
        // or device types, so both directions are exact reverses.
        var anyGroupAscending =
            new SortContainer<DaliNetworkDeviceRowModel>(
                NetworkDevicesSortParameters,
                string.Format(
                    Networks.Dali_Sort_DaliGroupAscending,
                    daliGroupNum),
                SortExpressionComparer<DaliNetworkDeviceRowModel>
                    .Ascending(m =>
                        sysExpr(m)
                    ));

        var anyGroupDescending =
            new SortContainer<DaliNetworkDeviceRowModel>(
                NetworkDevicesSortParameters,
                string.Format(
                    Networks.Dali_Sort_DaliGroupDescending,
                    daliGroupNum),
                SortExpressionComparer<DaliNetworkDeviceRowModel>
                    .Descending(m =>
                        sysExpr(m)
                    ));


        // Builds vm => vm.NetworkDaliGroupNAscending = container, which needs a writable property
        // of that name on DaliLineViewModel.
        var vm =
            Expression.Parameter(
                typeof(DaliLineViewModel),
                "vm");

        var ascendingConst =
            Expression.Constant(
                anyGroupAscending);
        var ascendingMember =
            Expression.Property(vm, ascendingProperty);
        var ascendingAssign =
            Expression.Assign(ascendingMember, ascendingConst);
        var ascendingLambda =
            Expression.Lambda<Action<DaliLineViewModel>>(
                ascendingAssign,
                vm);

        var descendingConst =
            Expression.Constant(
                anyGroupDescending);
        var descendingMember =
            Expression.Property(vm, descendingProperty);
        var descendingAssign =
            Expression.Assign(descendingMember, descendingConst);
        var descendingLambda =
            Expression.Lambda<Action<DaliLineViewModel>>(
                descendingAssign,
                vm);

        var ascendingAction =
            ascendingLambda.Compile();
        var descendingAction =
            descendingLambda.Compile();

        // The properties are assigned before the containers are added to the collection.
        ascendingAction(this);
        descendingAction(this);

        NetworkDevicesSortParameters.Add(anyGroupAscending);
        NetworkDevicesSortParameters.Add(anyGroupDescending);
    }


    #region View Models

    #region Properties

    public string Title
    {
        get
        {
            // Reads the helper's Value without a null check, so the helper must be created before
            // this property is read.
            return string.Format(
                Networks.DaliDeviceWorkspace_Title,
                titlepropertyhelper.Value);
        }
    }

    public string ProjectDevicesTitle
    {
        get
        {
            // Falls back to an empty string while the helper is not yet created or its value is
            // null.
            return projecttitlepropertyhelper?.Value ?? string.Empty;
        }
    }

    public bool ProjectGroupDataVisibility
    {
        get => projectgroupdatavisibility;
        // RaiseAndSetIfChanged stores the value and raises a change notification only when the new
        // value differs from the old one.
        set => this.RaiseAndSetIfChanged(ref projectgroupdatavisibility, value);
    }

    public bool NetworkGroupDataVisibility
    {
        get => networkgroupdatavisibility;
        set => this.RaiseAndSetIfChanged(ref networkgroupdatavisibility, value);
    }

    public int ProjectDevicesCount
    {
        get => projectdevicescount;
        set => this.RaiseAndSetIfChanged(ref projectdevicescount, value);
    }

    public int ProjectChannelsCount
    {
        get => projectchannelscount;
        set => this.RaiseAndSetIfChanged(ref projectchannelscount, value);
    }

    public int NetworkDevicesCount
    {
        get => networkdevicescount;
        set => this.RaiseAndSetIfChanged(ref networkdevicescount, value);
    }

    public LiveDaliNetwork? LiveDaliNetwork
    {
        get
        {
            // Returns null until the helper exists.
            return livedalinetworkhelper?.Value;
        }
    }

    public string NetworkDevicesCountStatus
    {
        get
        {
            return networkcountstatuspropertyhelper.Value;
        }
    }

    public IObservableCollection<DaliDeviceRowModel> ProjectDevices
    {
        get
        {
            // Returns the backing collection itself, not a copy, so changes made through this
            // property affect the list the view shows.
            return projectdevicesobservablecollection;
        }
    }

    public IList<DaliDeviceRowModel> ProjectChannelsList
    {
        get
        {
            // Flattens the rows into channel rows. SingleChannel and MultiChannel rows stand for
            // themselves, and the other two types are replaced by their Children. With one
            // SingleChannel row and one MultiDevice row holding three channel children, the result
            // has four entries. The Where step throws InvalidOperationException if a flattened
            // item is itself a device type that has children, which limits nesting to one level. A
            // new list is built on every read.
            return ProjectDevices
                .SelectMany(x =>
                    x.DeviceType switch
                        {
                            DaliProjectDeviceType.SingleChannel =>
                                new[] { x },

                            DaliProjectDeviceType.MultiChannel =>
                                new[] { x },

                            DaliProjectDeviceType.SingleDeviceWithChannel =>
                                x.Children.ToArray(),

                            DaliProjectDeviceType.MultiDevice =>
                                x.Children.ToArray(),

                            _ =>
                                throw new NotImplementedException()
                        })
                .Where(x =>
                    x.DeviceType switch
                    {
                        DaliProjectDeviceType.SingleChannel =>
                            true,

                        DaliProjectDeviceType.MultiChannel =>
                            true,

                        DaliProjectDeviceType.SingleDeviceWithChannel =>
                            throw new InvalidOperationException(),

                        DaliProjectDeviceType.MultiDevice =>
                            throw new InvalidOperationException(),

                        _ =>
                            throw new NotImplementedException()
                    })
                .ToList();
        }
    }

    public string NetworkErrorMessage
    {
        get
        {
            return networkerrormessagepropertyhelper.Value;
        }
    }

    public string NetworkStatusMessage
    {
        get
        {
            return networkstatusmessagepropertyhelper.Value;
        }
    }

    /// <summary>
    /// Only this class can replace the collection.
    /// </summary>
    public IObservableCollection<DaliNetworkDeviceRowModel> NetworkDevices { get; private set; }

    /// <summary>
    /// Both collections must be assigned before the Configure methods run, because every container
    /// is built with a reference to its collection.
    /// </summary>
    public SortParameterData<DaliDeviceRowModel> ProjectDevicesSortParameters { get; private set; }
    public SortParameterData<DaliNetworkDeviceRowModel> NetworkDevicesSortParameters { get; private set; }

    /// <summary>
    /// Raises a change notification only when the count changes.
    /// </summary>
    public int CheckedProjectDevicesCount
    {
        get => checkedprojectdevicescount;
        set => this.RaiseAndSetIfChanged(ref checkedprojectdevicescount, value);
    }

    public int CheckedProjectChannelsCount
    {
        get => checkedprojectchannelscount;
        set => this.RaiseAndSetIfChanged(ref checkedprojectchannelscount, value);
    }

    /// <summary>
    /// The setter raises a notification only when a different row is assigned.
    /// </summary>
    public DaliDeviceRowModel SelectedProjectChannelSingleItem
    {
        get => selectedprojectchannelsingleitem;
        set => this.RaiseAndSetIfChanged(ref selectedprojectchannelsingleitem, value);
    }

    /// <summary>
    /// The setter raises a notification only when the term actually changes.
    /// </summary>
    public string ProjectDevicesSearchTerm
    {
        get => projectdevicessearchterm;
        set => this.RaiseAndSetIfChanged(ref projectdevicessearchterm, value);
    }

    /// <summary>
    /// Assigning a new group raises a notification so that bindings pick up the replacement.
    /// </summary>
    public CheckableItemGroup<DaliNetworkDeviceRowModel> CheckableNetworkDevices
    {
        get => checkablenetworkdevices;
        set => this.RaiseAndSetIfChanged(ref checkablenetworkdevices, value);
    }

    public CheckableItemGroup<DaliDeviceRowModel> CheckableProjectDevices
    {
        get => checkableProjectDevices;
        set => this.RaiseAndSetIfChanged(ref checkableProjectDevices, value);
    }

    public NetworkStatusEnum NetworkStatus
    {
        get
        {
            // Reads the helper's Value without a null check, so the helper must exist before this
            // property is read.
            return networkstatuspropertyhelper.Value;
        }
    }

    /// <summary>
    /// Reports false until the helper exists.
    /// </summary>
    public bool FullScanSuccess { get { return fullScanSuccessPropertyHelper?.Value ?? false; } }
    #endregion

    #endregion

    #region Commands
    #region Network Actions
    /// <summary>
    /// The command properties have private setters, so only this class assigns them.
    /// </summary>
    public ReactiveCommand<Unit, Unit> QuickScanNetwork { get; private set; }
    public ReactiveCommand<Unit, Unit> ExtendedScanNetwork { get; private set; }
    public ReactiveCommand<Unit, Unit> FullScanNetwork { get; private set; }
    public ReactiveCommand<Unit, Unit> DiscoverFaults { get; private set; }
    public ReactiveCommand<Unit, Unit> AddressUnaddressedNetwork { get; private set; }
    public ReactiveCommand<Unit, Unit> RefreshNetwork { get; private set; }
    public ReactiveCommand<Unit, Unit> ResetDevice { get; private set; }
    public ReactiveCommand<Unit, Unit> ResetAll { get; private set; }
    public ReactiveCommand<Unit, Unit> NetworkDeviceReaddressOne { get; private set; }

    /// <summary>
    /// The setter raises a notification only when the flag changes.
    /// </summary>
    public bool IsAutoIdentifyEnabled { get => isautoidentifyenabled; set => this.RaiseAndSetIfChanged(ref isautoidentifyenabled, value); }


    #endregion
    #endregion
}
