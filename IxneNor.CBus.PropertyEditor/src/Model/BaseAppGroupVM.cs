using Splat;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace IxneNor.CBus.PropertyEditor.Model;

using IxneNor.CBus.Services;
using Language;
using ReactiveUI;
using System.Reactive.Linq;

/// <summary>
/// A lightweight ViewModel that satisfies the needs of the group control
/// </summary>
public abstract class BaseAppGroupVM : BaseCompositeVM {
    /// <summary> The scheduler service implementation. </summary>
    protected readonly ISchedulerService schedulerService;
    /// <summary> The network service implementation. </summary>
    protected readonly INetworkService networkService;
    /// <summary> The dialog service implementation. </summary>
    protected readonly IDialogService dialogService;

    /// <summary> Gets or sets the is group member. </summary>
    public abstract bool IsMember { get; set; }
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
    /// <summary> Gets the tool tip for the group control. </summary>
    public abstract string ToolTip { get; }
    /// <summary> Gets the state of the edit button. </summary>
    public abstract bool EditButtonIsEnabled { get; }
    /// <summary> Gets the visiblity of the edit button. </summary>
    public abstract bool EditButtonIsVisible { get; }
    /// <summary> Gets the visiblity of the add button. </summary>
    public abstract bool AddButtonIsVisible { get; }
    /// <summary> Gets the state of the add button. </summary>
    public abstract bool AddButtonIsEnabled { get; }
    /// <summary> Gets the visiblity of the is member checkbox. </summary>
    public abstract bool IsMemberVisible { get; }
    /// <summary> Gets the is enabled state of the is member control. </summary>
    public abstract bool IsMemberEnabled { get; }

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

    /// <summary> Initializes a new instance of the <see cref="BaseAppGroupVM"/> class. </summary>
    protected BaseAppGroupVM(GroupServices? services = null) {
        // Either the caller's record supplies all three services or each is fetched from the Splat
        // locator. The locator path needs all three registered beforehand: GetService yields null
        // when one is not, and the ! merely silences the nullable warning, so the field stays null
        // without any error here. The record deconstructs in its positional order (scheduler,
        // network, dialog), which differs from the network, dialog, scheduler order returned by
        // GroupControlHandlerServices.
        Log.Trace("Entered BaseAppGroupVM");
        (schedulerService, networkService, dialogService) =
            services ?? new GroupServices(Splat.Locator.Current.GetService<ISchedulerService>()!,
                                          Splat.Locator.Current.GetService<INetworkService>()!,
                                          Splat.Locator.Current.GetService<IDialogService>()!);

        // These names are strings that nothing checks at compile time, so a renamed property has
        // to be renamed here too. IsMember is declared on this class but left out of the list,
        // unlike in BaseAppGroupMemberVM. The call happens before any derived constructor body
        // runs.
        TrackProperties("ApplicationIndex", "SelectedGroupAddress", "GroupItemsSource");
        Log.Trace("Exited BaseAppGroupVM");
    }

    /// <summary> Gets the Handler Services as a ValueTuple. </summary>
    public System.ValueTuple<INetworkService, IDialogService, ISchedulerService> GroupControlHandlerServices => new(networkService, dialogService, schedulerService);

    /// <summary>
    /// Defines the <see cref="IxneNor.CBus.PropertyEditor.Model.BaseAppGroupVM.GroupServices" />.
    /// </summary>
    /// <remarks>
    /// Initializes a new instance of the <see cref="GroupServices"/> class.
    /// </remarks>
    /// <param name="SchedulerService">The SchedulerService<see cref="ISchedulerService"/>.</param>
    /// <param name="NetworkService">The NetworkService<see cref="INetworkService"/>.</param>
    /// <param name="DialogService">The DialogService<see cref="IDialogService"/>.</param>
    public record GroupServices(ISchedulerService SchedulerService, INetworkService NetworkService, IDialogService DialogService);
}
