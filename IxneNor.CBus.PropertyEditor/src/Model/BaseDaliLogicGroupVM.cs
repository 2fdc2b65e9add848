using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using DynamicData;
using FluentValidation.Results;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model;

/// <summary>
/// Base for view models that pick a DaliLogic group by application index and group address. Derived
/// classes supply the addresses, option lists and button states.
/// </summary>
public abstract class BaseDaliLogicGroupVM : BaseCompositeVM
{
    #region Dependency Injections Services
    protected readonly ISchedulerService _schedulerService;
    protected readonly INetworkService _networkService;
    protected readonly IDialogService _dialogService;
    #endregion

    #region Abstract Members
    public abstract int NetworkAddress { get; }
    public abstract int ApplicationAddress { get; }
    public abstract int SelectedApplicationIndex { get; set; }

    public abstract int SelectedGroupAddress { get; set; }

    public abstract string ToolTip { get; }
    public abstract bool EditButtonIsEnabled { get; }
    public abstract bool AddButtonIsEnabled { get; }
    public abstract bool EditButtonIsVisible { get; }
    public abstract bool AddButtonIsVisible { get; }
    public abstract ReadOnlyObservableCollection<DaliLogicComboBoxOption> GroupItemsSource { get; }
    public abstract ReadOnlyObservableCollection<DaliLogicComboBoxOption> ApplicationIndexItemsSource { get; set; }
    #endregion

    #region Reactive Commands

    // Dialog and View Management
    public ReactiveCommand<int, Unit> EditGroupFromAddressDialog { get; set; } = null!;
    /// <summary>
    /// These commands start as null! and the base never assigns them, so a derived class must
    /// create each one before the view binds to it.
    /// </summary>
    public ReactiveCommand<Unit, Unit> AddNewGroupDialog { get; set; } = null!;

    // Validation
    public ReactiveCommand<string, bool> ValidateGroupName { get; set; } = null!;

    // Add new group
    public ReactiveCommand<string, Unit> AddNewGroupFromName { get; set; }= null!;
    #endregion

    /// <summary>
    /// Loads view model specific dependencies, taking the given services if provided
    /// and otherwise resolving them from the service locator.
    /// </summary>
    protected BaseDaliLogicGroupVM(DaliLogicGroupServices? services = null)
    {
        Log.Trace($"Entered {nameof(BaseDaliLogicGroupVM)}");
        // Inject Current Services using DynamicLocator (if not given in constructor)
        if (services is (var schedulerService, var networkService, var dialogService))
        {
            // Reached only for a non-null argument, because a positional pattern never matches
            // null. The record deconstructs in declared order: scheduler, network, dialog.
            _schedulerService = schedulerService;
            _networkService = networkService;
            _dialogService = dialogService;
        }
        else
        {
            // GetService returns null for an unregistered type. The ! only silences the warning,
            // so a missing registration shows up later as a NullReferenceException on first use.
            _schedulerService = Splat.Locator.Current.GetService<ISchedulerService>()!;
            _networkService = Splat.Locator.Current.GetService<INetworkService>()!;
            _dialogService = Splat.Locator.Current.GetService<IDialogService>()!;
        }
        
        // Initialisation
        TrackProperties(new[]
        {
            nameof(SelectedApplicationIndex),
            nameof(ApplicationIndexItemsSource),
            nameof(SelectedGroupAddress),
            nameof(GroupItemsSource)
        });

        
        Log.Trace($"Exited {nameof(BaseDaliLogicGroupVM)}");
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
        // The order here is network, dialog, scheduler, not the constructor's scheduler, network,
        // dialog. Callers must deconstruct by position accordingly.
        get => (_networkService, _dialogService, _schedulerService);
    }
    #endregion

    /// <summary>
    /// As a record it has value equality, so two options with the same name and address compare
    /// equal.
    /// </summary>
    public record DaliLogicComboBoxOption(string Name, int Address);
    
    /// <summary>
    /// Supplied whole or not at all. There is no partial fallback to the locator for a single
    /// service.
    /// </summary>
    public record DaliLogicGroupServices(
        ISchedulerService SchedulerService,
        INetworkService NetworkService,
        IDialogService DialogService);
    
}
