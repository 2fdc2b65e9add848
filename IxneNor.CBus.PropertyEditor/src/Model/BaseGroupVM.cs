using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Windows.Interop;
using DynamicData;
using FluentValidation.Results;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model;

/// <summary>
/// Base for view models that pick a group by address. Derived classes supply the addresses, group
/// list and button states.
/// </summary>
public abstract class BaseGroupVM : BaseCompositeVM
{
    #region Dependency Injections Services
    protected readonly ISchedulerService schedulerService;
    protected readonly INetworkService networkService;
    protected readonly IDialogService dialogService;
    #endregion

    #region Abstract Members
    public abstract int NetworkAddress { get; }
    public abstract int ApplicationAddress { get; }

    public abstract int SelectedGroupAddress { get; set; }

    public abstract string ToolTip { get; }
    public abstract bool EditButtonIsEnabled { get; }
    public abstract bool EditButtonIsVisible { get; }
    public abstract bool AddButtonIsVisible { get; }
    public abstract ReadOnlyObservableCollection<Group> GroupItemsSource { get; }
    #endregion
    
    #region Reactive Commands
    
    // Dialog and View Management
    public ReactiveCommand<int, Unit> EditGroupFromAddressDialog { get; set; } = null!;
    /// <summary>
    /// These commands start as null! and the base never assigns them, so a derived class must
    /// create each one before binding.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AddNewGroupDialog { get; set; } = null!;

    // Validation
    public ReactiveCommand<string, bool> ValidateGroupName { get; set; } = null!;

    // Add new group
    public ReactiveCommand<string, Unit> AddNewGroupFromName { get; set; } = null!;
    #endregion
    
    /// <summary>
    /// Loads view model specific dependencies, taking the given services if provided
    /// and otherwise resolving them from the service locator.
    /// </summary>
    protected BaseGroupVM(GroupServices? services = null)
    {
        Log.Trace($"Entered {nameof(BaseGroupVM)}");
        
        // Inject Current Services using DynamicLocator (if not given in constructor)
        switch(services)
        {
            // { } matches any non-null services and deconstructs it in declared order: scheduler,
            // network, dialog.
            case { } provided:
                (schedulerService, networkService, dialogService) = provided;
                break;
            // Null services fall back to the locator. GetService returns null for an unregistered
            // type, and the ! hides that until first use.
            default:
                schedulerService = Splat.Locator.Current.GetService<ISchedulerService>()!;
                networkService = Splat.Locator.Current.GetService<INetworkService>()!;
                dialogService = Splat.Locator.Current.GetService<IDialogService>()!;
                break;
        }
        
        // Initialisation
        TrackProperties(new[]
        {
            nameof(SelectedGroupAddress),
            nameof(GroupItemsSource)
            
        });
        Log.Trace($"Exited {nameof(BaseGroupVM)}");
    }
    #region GroupControlHandler Helpers
    /// <summary>
    /// Gets the grouped <see cref="INetworkService"/>, <see cref="IDialogService"/>,
    /// and <see cref="ISchedulerService"/> for ease of use with logic written in the
    /// derived view models' reactive commands.
    /// </summary>
    /// <value>
    /// A tuple containing the grouped <see cref="INetworkService"/>,
    /// <see cref="IDialogService"/>, and <see cref="ISchedulerService"/>.
    /// </value>
    public (INetworkService, IDialogService, ISchedulerService) GroupControlHandlerServices
    {
        // The order is network, dialog, scheduler, unlike the constructor's scheduler, network,
        // dialog.
        get => (networkService, dialogService, schedulerService);
    }
    #endregion
    
    /// <summary>
    /// Record value equality makes options with the same name and address compare equal.
    /// </summary>
    public record GroupComboBoxOption(string Name, int Address);
    
    public record GroupServices(
        ISchedulerService SchedulerService,
        INetworkService NetworkService,
        IDialogService DialogService);
}
