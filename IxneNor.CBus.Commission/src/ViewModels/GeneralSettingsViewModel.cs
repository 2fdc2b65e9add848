/*
 * Edits the general settings: log level, the remember-window-layout flag and the default
 * temperature. Each is held in a Setting wrapper and marks the view model modified when replaced.
 * The class also offers two commands. One extracts the log to a file, and it cannot run while an
 * extraction is in progress. The other asks for confirmation and then flags a window layout reset
 * on the settings service. InitialiseFromSettings loads the values from the service, and
 * GetApplicationSettings builds the GeneralSettings object to save.
 */
using static Splat.DependencyResolverMixins;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels;

public class GeneralSettingsViewModel : ValidatableViewModel
{
    /// <summary>
    /// These defaults stay in use if the service has no settings when InitialiseFromSettings runs.
    /// </summary>
    private Setting<LoggingLevel> loglevel = new(LoggingLevel.Information);
    private Setting<bool> rememberwindowlayout = new(false);
    private Setting<Temperature> defaulttemperature = new(Temperature.Celsius);
    /// <summary>
    /// A plain value, not a Setting wrapper, so changing it never marks the view model modified.
    /// </summary>
    private ExtractLog extractlogdays = ExtractLog.Never;
    private readonly IDialogService dialogservice;
    private readonly ISettingsService settingsservice;
    private readonly ObservableAsPropertyHelper<bool> isextracting;
    private readonly CompositeDisposable disposables = [];
    private bool disposed = false;

    public GeneralSettingsViewModel(IDialogService dialogsvc = null, ISettingsService settingssvc = null)
    {
        Log.Trace("Entered constructor (GeneralSettingsViewModel)");
        this.dialogservice = dialogsvc ?? Splat.Locator.Current.GetService<IDialogService>();
        this.settingsservice = settingssvc ?? Splat.Locator.Current.GetService<ISettingsService>();

        // The query is built before isextracting is assigned, which is why the IsExtracting getter
        // must handle null.
        IObservable<bool> extractLogCommandCanExecute = this.WhenAnyValue(x => x.IsExtracting, extract => !extract);
        ExtractLogCommand = ReactiveCommand.CreateFromTask<ExtractLog>(ExecuteExtractLog, extractLogCommandCanExecute);
        // IsExecuting drives IsExtracting, and IsExtracting drives can-execute. Together they
        // disable the command while it runs, so two extractions cannot overlap.
        _ = ExtractLogCommand.IsExecuting.ToProperty(this, x => x.IsExtracting, out isextracting, initialValue: false);

        ResetWindowLayoutCommand = ReactiveCommand.CreateFromTask(ExecuteResetWindowLayout);
        Log.Trace("Exited constructor (GeneralSettingsViewModel)");

    }

    #region Properties
    public bool IsExtracting
    {
        // Returns false until the helper exists and has produced a value.
        get => isextracting?.Value ?? false;
    }

    public Setting<LoggingLevel> LogLevel
    {
        get => loglevel;
        set
        {
            _ = this.RaiseAndSetIfChanged(ref loglevel, value);
            IsModified = true;
        }

    }

    public Setting<bool> RememberWindowLayout
    {
        get => rememberwindowlayout;
        set
        {
            _ = this.RaiseAndSetIfChanged(ref rememberwindowlayout, value);
            IsModified = true;
        }
    }

    public ExtractLog ExtractDays
    {
        get => extractlogdays;
        set
        {
            _ = this.RaiseAndSetIfChanged(ref extractlogdays, value);
        }
    }
    public ReactiveCommand<ExtractLog, Unit> ExtractLogCommand { get; set; }

    public ReactiveCommand<Unit, Unit> ResetWindowLayoutCommand { get; set; }

    public Setting<Temperature> DefaultTemperature
    {
        get => defaulttemperature;
        set
        {
            _ = this.RaiseAndSetIfChanged(ref defaulttemperature, value);
            IsModified = true;
        }
    }

    #endregion

    #region Methods

    internal void InitialiseFromSettings()
    {
        ApplicationSettings appsettings = settingsservice.Settings;
        if (appsettings != null)
        {
            LogLevel = new Setting<LoggingLevel>(appsettings.General.Logging.Level);
            ExtractDays = appsettings.General.Logging.ExtractDays;
            RememberWindowLayout = new Setting<bool>(appsettings.General.Layout.RememberWindowLayout);
            DefaultTemperature = new Setting<Temperature>(appsettings.General.DefaultTemperature);
        }
    }

    internal GeneralSettings GetApplicationSettings()
    {
        return new GeneralSettings()
        {
            Layout = new LayoutSettings()
            {
                RememberWindowLayout = this.RememberWindowLayout.Current
            },
            Logging = new LogSettings()
            {
                Level = this.LogLevel.Current,
                ExtractDays = ExtractLog.Never
            },
            DefaultTemperature = this.DefaultTemperature.Current
        };
    }

    /// <summary>
    /// The extract option passed to the command goes straight to the settings service.
    /// </summary>
    private async Task ExecuteExtractLog(ExtractLog extractLog)
    {
        Log.Trace("Entered ExecuteExtractLog");
        try
        {
            await settingsservice.ExtractLogToFile(extractLog);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error in ExecuteExtractLog");
            _ = await dialogservice.ShowErrorDialogAsync(Language.AppSettings.Confirmation_ExtractLog, ex.Message);
        }
        finally
        {
            Log.Trace("Exited ExecuteExtractLog");
        }
    }

    private async Task ExecuteResetWindowLayout()
    {
        Log.Trace("Entered ExecuteResetWindowLayout");
        try
        {
            DialogResult result = await dialogservice.ShowConfirmationDialogAsync(Language.AppSettings.Confirmation_ResetWindowLayout, Language.AppSettings.Confirmation_ResetWindowLayoutMessage, DialogButton.YesNo);
            // A null result or any answer other than Yes leaves the layout flag unchanged.
            if (result?.Reason == DialogReason.Yes)
            {
                // Only sets a flag on the service. Nothing here changes a window.
                settingsservice.IsLayoutChangeTriggered = true;
            }

        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error in ExecuteResetWindowLayout");
        }
        finally
        {
            Log.Trace("Exited ExecuteResetWindowLayout");
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        // Releases the command subscriptions only for an explicit Dispose, not from a finaliser
        // path.
        if (disposing)
        {
            disposables.Dispose();
        }

        base.Dispose(disposing);
        disposed = true;
    }

    #endregion

}
