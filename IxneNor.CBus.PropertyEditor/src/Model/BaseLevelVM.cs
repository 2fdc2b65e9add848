/*
 * Abstract base for view models that choose a level by address. It holds the scheduler, network
 * and dialog services, plus four commands that a subclass assigns. The constructor takes the
 * services from a LevelServices record when one is given, and otherwise resolves each service from
 * Splat's Locator. It then registers the selected-level and items-source property names with
 * TrackProperties. Subclasses supply the addresses, tooltip, button states and level list.
 */
using Splat;
using System.Collections.ObjectModel;
using System.Reactive;
using ReactiveUI;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model;

public abstract class BaseLevelVM : BaseCompositeVM
{
    protected readonly ISchedulerService schedulerService;
    protected readonly INetworkService networkService;
    protected readonly IDialogService dialogService;

    public record LevelComboBoxOption(string Name, int Address);

    /// <summary>
    /// The null! initialiser only silences the nullable warning: each command stays null until
    /// assigned, so it must be set before it is bound or invoked.
    /// </summary>
    public ReactiveCommand<int, Unit> EditLevelFromAddressDialog { get; set; } = null!;
    public ReactiveCommand<Unit, Unit> AddNewLevelDialog { get; set; } = null!;
    public ReactiveCommand<string, bool> ValidateLevelName { get; set; } = null!;
    public ReactiveCommand<string, Unit> AddNewLevelFromName { get; set; } = null!;

    public record LevelServices(ISchedulerService SchedulerService, INetworkService NetworkService, IDialogService DialogService);

    protected BaseLevelVM(LevelServices? services = null)
    {
        Log.Trace($"Entered {nameof(BaseLevelVM)}");

        if (services is not null)
        {
            (schedulerService, networkService, dialogService) = services;
        }
        else
        {
            schedulerService = Locator.Current.GetService<ISchedulerService>();
            networkService = Locator.Current.GetService<INetworkService>();
            dialogService = Locator.Current.GetService<IDialogService>();
        }

        // Things to do when any property changes
        TrackProperties(new[]
        {
            nameof(SelectedLevelAddress),
            nameof(LevelItemsSource)
        });

        Log.Trace($"Exited {nameof(BaseLevelVM)}");
    }

    public abstract int NetworkAddress { get; }
    public abstract int ApplicationAddress { get; }
    public abstract int GroupAddress { get; }
    public abstract int SelectedLevelAddress { get; set; }
    public abstract string ToolTip { get; }
    public abstract bool EditButtonIsEnabled { get; }
    public abstract bool EditButtonIsVisible { get; }
    public abstract bool AddButtonIsVisible { get; }
    public abstract ReadOnlyObservableCollection<Models.Level> LevelItemsSource { get; }

    /// <summary>
    /// The tuple order here is network, dialog, scheduler, which differs from the order in
    /// LevelServices.
    /// </summary>
    public (INetworkService networkService, IDialogService dialogService, ISchedulerService schedulerService) LevelControlHandlerServices =>
        (networkService, dialogService, schedulerService);
}
