using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using Splat;
using ReactiveUI;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;

namespace IxneNor.CBus.PropertyEditor.Model;

using IxneNor.CBus.Services;
using Language;
using System.Linq;
using IxneNor.CBus.Models;

/// <summary>
/// A lightweight ViewModel that satisfies the needs of the application control
/// </summary>
public abstract class BaseApplicationVM : BaseCompositeVM {
    /// <summary> The scheduler service implementation. </summary>
    protected readonly ISchedulerService _schedulerService;
    /// <summary> The network service implementation. </summary>
    protected readonly INetworkService _networkService;
    /// <summary> The dialog service implementation. </summary>
    protected readonly IDialogService _dialogService;

    /// <summary> Gets the application network address. </summary>
    public abstract int NetworkAddress { get; }
    /// <summary> Gets or sets the selected application address. </summary>
    public abstract int SelectedApplicationAddress { get; set; }
    /// <summary> Gets the ToolTip. </summary>
    public abstract string ToolTip { get; }
    /// <summary> Gets the state of the edit button. </summary>
    public abstract bool EditButtonIsEnabled { get; }
    /// <summary> Gets the visiblity of the edit button. </summary>
    public abstract bool EditButtonIsVisible { get; }
    /// <summary> Gets the visiblity of the add button. </summary>
    public abstract bool AddButtonIsVisible { get; }
    /// <summary> Gets a value indicating whether only the lighting range is supported by the application control. </summary>
    public abstract bool OnlyLightingRangeApplicationSupported { get; }
    /// <summary> Gets the array of application items. </summary>
    public abstract ReadOnlyObservableCollection<IxneNor.CBus.Models.Application> ApplicationItemsSource { get; }

    /// <summary> Dispatched when the user requests to open the edit dialog for a selected app from address. </summary>
    /// <remarks> This command will execute on the UI thread and has a generic int as the parameter. </remarks>
    [AllowNull]
    public ReactiveCommand<int, Unit> EditApplicationFromAddressDialog { get; set; } = default!;
    /// <summary> Dispatched when the user requests to add a new application. </summary>
    /// <remarks> This command will execute on the UI thread and has no parameter. </remarks>
    [AllowNull]
    public ReactiveCommand<Unit, Unit> AddNewApplicationDialog { get; set; } = default!;
    /// <summary> Dispatched when the user has requested to validate the app name. </summary>
    /// <remarks> This command will execute on the UI thread and has a generic string as the parameter. </remarks>
    [AllowNull]
    public ReactiveCommand<string, bool> ValidateApplicationName { get; set; } = default!;
    /// <summary> Dispatched when the user has requested to add a new app from a name. </summary>
    /// <remarks> This command will execute on the UI thread and has a generic string as the parameter. </remarks>
    [AllowNull]
    public ReactiveCommand<string, Unit> AddNewApplicationFromName { get; set; } = default!;

    /// <summary> Initializes a new instance of the <see cref="BaseApplicationVM"/> class. </summary>
    protected BaseApplicationVM(ApplicationServices? services = null) {
        Log.Trace("Entered BaseApplicationVM");
        // A supplied record wins outright: all three fields come from it and the locator is not
        // consulted. The record deconstructs as scheduler, network, dialog, while
        // ApplicationControlHandlerServices returns network, dialog, scheduler, so match them by
        // type rather than by position.
        if (services is not null) {
            (_schedulerService, _networkService, _dialogService) = services;
        } else {
            // Each service is resolved from the Splat locator on its own. GetService returns null
            // for a missing registration and the ! only silences the nullable warning, so all
            // three must be registered before this constructor runs without a record.
            _schedulerService = Locator.Current.GetService<ISchedulerService>()!;
            _networkService = Locator.Current.GetService<INetworkService>()!;
            _dialogService = Locator.Current.GetService<IDialogService>()!;
        }
        // The names are plain strings with no compile-time check, so renaming
        // SelectedApplicationAddress or ApplicationItemsSource requires changing them here as
        // well. Any derived constructor body runs after this call.
        TrackProperties("SelectedApplicationAddress", "ApplicationItemsSource");
        Log.Trace("Exited BaseApplicationVM");
    }

    /// <summary> Gets the Handler Services as a ValueTuple. </summary>
    public System.ValueTuple<INetworkService, IDialogService, ISchedulerService> ApplicationControlHandlerServices => new(_networkService, _dialogService, _schedulerService);

    /// <summary>
    /// Defines the <see cref="IxneNor.CBus.PropertyEditor.Model.BaseApplicationVM.ApplicationServices" />.
    /// </summary>
    /// <remarks>
    /// Initializes a new instance of the <see cref="ApplicationServices"/> class.
    /// </remarks>
    /// <param name="SchedulerService">The SchedulerService<see cref="ISchedulerService"/>.</param>
    /// <param name="NetworkService">The NetworkService<see cref="INetworkService"/>.</param>
    /// <param name="DialogService">The DialogService<see cref="IDialogService"/>.</param>
    public record ApplicationServices(ISchedulerService SchedulerService, INetworkService NetworkService, IDialogService DialogService);
}
