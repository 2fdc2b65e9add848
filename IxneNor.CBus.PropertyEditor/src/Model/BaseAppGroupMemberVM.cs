using Splat;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using ReactiveUI;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace IxneNor.CBus.PropertyEditor.Model;

using Language;
using IxneNor.CBus.Services;

/// <summary>
/// A lightweight ViewModel that satisfies the needs of the group control
/// </summary>
public abstract class BaseAppGroupMemberVM : BaseCompositeVM {
    /// <summary> The scheduler service implementation. </summary>
    protected readonly ISchedulerService schedulerService;
    /// <summary> The network service implementation. </summary>
    protected readonly INetworkService networkService;
    /// <summary> The dialog service implementation. </summary>
    protected readonly IDialogService dialogService;

    /// <summary> Group Member IsMember </summary>
    public abstract bool IsMember { get; set; }
    /// <summary> Group Member IsMemberIsEnabled </summary>
    public virtual bool IsMemberIsEnabled { get; set; } = true;
    /// <summary> Group Member IsMemberToolTip </summary>
    public abstract string IsMemberToolTip { get; set; }
    /// <summary> Gets the application network address. </summary>
    public abstract int NetworkAddress { get; }
    /// <summary> Gets or sets the applications application index. </summary>
    public abstract int ApplicationIndex { get; set; }
    /// <summary> Gets the array of application items. </summary>
    public abstract ReadOnlyObservableCollection<Interfaces.ApplicationIndexAndAddress> SelectedAppIndexItemSource { get; }
    /// <summary> Gets the current applications address. </summary>
    public abstract int ApplicationAddress { get; }
    /// <summary> Gets the Group Items for the selected application. </summary>
    public abstract ReadOnlyObservableCollection<IxneNor.CBus.Models.Group> GroupItemsSource { get; }
    /// <summary> Gets or sets the selected group address. </summary>
    public abstract int SelectedGroupAddress { get; set; }
    /// <summary> Gets the name of the selected group. </summary>
    public abstract IxneNor.CBus.Models.Group? SelectedGroup { get; }
    /// <summary> Group Member ToolTip </summary>
    public abstract string ToolTip { get; }
    /// <summary> Gets the state of the edit button. </summary>
    public abstract bool EditButtonIsEnabled { get; }
    /// <summary> Gets the visiblity of the edit button. </summary>
    public abstract bool EditButtonIsVisible { get; }
    /// <summary> Gets the visiblity of the add button. </summary>
    public abstract bool AddButtonIsVisible { get; }

    /// <summary> Dispatched when the user requests to open the edit dialog for a selected group from address. </summary>
    /// <remarks> This command will execute on the UI thread and has a generic int as the parameter. </remarks>
    [AllowNull]
    public ReactiveCommand<int, Unit> EditGroupFromAddressDialog { get; set; } = default!;
    /// <summary> Dispatched when the user requests to add a new group. </summary>
    /// <remarks> This command will execute on the UI thread and has no parameter. </remarks>
    [AllowNull]
    public ReactiveCommand<Unit, Unit> AddNewGroupDialog { get; set; } = default!;
    /// <summary> Dispatched when the user has requested to validate the group name. </summary>
    /// <remarks> This command will execute on the UI thread and has a generic string as the parameter. </remarks>
    [AllowNull]
    public ReactiveCommand<string, bool> ValidateGroupName { get; set; } = default!;
    /// <summary> Dispatched when the user has requested to add a new group from a name. </summary>
    /// <remarks> This command will execute on the UI thread and has a generic string as the parameter. </remarks>
    [AllowNull]
    public ReactiveCommand<string, Unit> AddNewGroupFromName { get; set; } = default!;

    /// <summary> Initializes a new instance of the <see cref="BaseAppGroupMemberVM"/> class. </summary>
    protected BaseAppGroupMemberVM(GroupServices? services = null) {
        // Services come either all from the caller's record or all from the Splat locator, never a
        // mix. Without a record, all three must already be registered in the locator: GetService
        // returns null for a missing registration, and the trailing ! only silences the nullable
        // warning. The record deconstructs in its positional order (scheduler, network, dialog),
        // while GroupControlHandlerServices hands the services out as network, dialog, scheduler,
        // so match them by type, not by position.
        Log.Trace("Entered BaseAppGroupMemberVM");
        (schedulerService, networkService, dialogService) =
            services ?? new GroupServices(Splat.Locator.Current.GetService<ISchedulerService>()!,
                                          Splat.Locator.Current.GetService<INetworkService>()!,
                                          Splat.Locator.Current.GetService<IDialogService>()!);

        // Property names are passed as plain strings, so renaming any of these four properties
        // means updating this list by hand; the compiler will not catch a mismatch. IsMember is
        // tracked here but not in BaseAppGroupVM. This runs inside the base constructor, before
        // any derived constructor body has run.
        TrackProperties("IsMember", "ApplicationIndex", "SelectedGroupAddress", "GroupItemsSource");
        Log.Trace("Exited BaseAppGroupMemberVM");
    }

    /// <summary> Gets the Handler Services as a ValueTuple. </summary>
    public System.ValueTuple<INetworkService, IDialogService, ISchedulerService> GroupControlHandlerServices => new(networkService, dialogService, schedulerService);

    /// <summary>
    /// Defines the <see cref="IxneNor.CBus.PropertyEditor.Model.BaseAppGroupMemberVM.GroupServices" />.
    /// </summary>
    /// <remarks>
    /// Initializes a new instance of the <see cref="GroupServices"/> class.
    /// </remarks>
    /// <param name="SchedulerService">The SchedulerService<see cref="ISchedulerService"/>.</param>
    /// <param name="NetworkService">The NetworkService<see cref="INetworkService"/>.</param>
    /// <param name="DialogService">The DialogService<see cref="IDialogService"/>.</param>
    public record GroupServices(ISchedulerService SchedulerService, INetworkService NetworkService, IDialogService DialogService);
}
