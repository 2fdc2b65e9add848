/*
 * Holds the C-Bus part of the application settings as editable Setting wrappers.
 * InitialiseFromSettings loads them from the settings service, and GetCBusSettings copies their
 * Current values into a new CBusSettings for saving. Every property setter marks the view model as
 * modified. The ApplicationLog setter also opens or closes the C-Gate status change port to match
 * the new value. Each service comes from a constructor argument or, when that is null, from the
 * Splat locator.
 */
using static Splat.DependencyResolverMixins;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ReactiveUI;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Services;


namespace IxneNor.CBus.Commission.ViewModels;

public class CBusSettingsViewModel : ValidatableViewModel
{
    #region Private members    

    private Setting<bool> liveLevels;
    private Setting<bool> applicationLog;
    private Setting<bool> allowUserDefinedApplication;
    private Setting<bool> allowULegacyApplication;
    private Setting<TagDisplayFormat> tagDisplayFormat;
    private readonly IDialogService dialogservice;
    private readonly ISettingsService settingsservice;
    private readonly ICGateService cgateService;
    /// <summary>
    /// Disposed with the view model; nothing in this class adds to it.
    /// </summary>
    private readonly CompositeDisposable disposables = [];
    private bool disposed = false;
    #endregion

    #region Properties
    public Setting<bool> LiveLevels
    {
        get => liveLevels;
        set
        {
            // IsModified is set to true even when RaiseAndSetIfChanged finds no change. So
            // InitialiseFromSettings, which assigns every property, also leaves the view model
            // marked as modified.
            _ = this.RaiseAndSetIfChanged(ref liveLevels, value);
            IsModified = true;
        }
    }

    public Setting<bool> ApplicationLog
    {
        get => applicationLog;
        set
        {
            _ = this.RaiseAndSetIfChanged(ref applicationLog, value);
            // Runs only when a new wrapper is assigned, not when Current changes inside an
            // existing wrapper. The value must not be null, because its Current is read here.
            ToggleStatusChangeConnection(value.Current);
            IsModified = true;
        }
    }

    public Setting<bool> AllowUserDefinedApplication
    {
        get => allowUserDefinedApplication;
        set
        {
            _ = this.RaiseAndSetIfChanged(ref allowUserDefinedApplication, value);
            IsModified = true;
        }
    }

    public Setting<bool> AllowULegacyApplication
    {
        get => allowULegacyApplication;
        set
        {
            _ = this.RaiseAndSetIfChanged(ref allowULegacyApplication, value);
            IsModified = true;
        }
    }

    public Setting<TagDisplayFormat> TagDisplayFormat
    {
        get => tagDisplayFormat;
        set
        {
            _ = this.RaiseAndSetIfChanged(ref tagDisplayFormat, value);
            IsModified = true;
        }
    }
    #endregion

    #region Constructors  
    public CBusSettingsViewModel(IDialogService dialogsvc = null, ISettingsService settingssvc = null, ICGateService cGateSvc = null)
    {
        Log.Trace("Entered constructor (CBusSettingsViewModel)");
        this.dialogservice = dialogsvc ?? Splat.Locator.Current.GetService<IDialogService>();
        this.settingsservice = settingssvc ?? Splat.Locator.Current.GetService<ISettingsService>();
        this.cgateService = cGateSvc ?? Splat.Locator.Current.GetService<ICGateService>();
        Log.Trace("Exited constructor (CBusSettingsViewModel)");
    }
    #endregion

    #region Methods    

    /// <summary>
    /// If the service has no settings, the wrappers keep their previous values, which are null on
    /// first use.
    /// </summary>
    internal void InitialiseFromSettings()
    {
        ApplicationSettings appsettings = settingsservice.Settings;
        if (appsettings != null)
        {
            LiveLevels = new Setting<bool>(appsettings.CBusSettings.LiveLevels);
            ApplicationLog = new Setting<bool>(appsettings.CBusSettings.ApplicationLog);
            AllowUserDefinedApplication = new Setting<bool>(appsettings.CBusSettings.AllowUserDefinedApplicationCreation);
            AllowULegacyApplication = new Setting<bool>(appsettings.CBusSettings.AllowLegacyApplicationCreation);
            TagDisplayFormat = new Setting<TagDisplayFormat>(appsettings.CBusSettings.TagDisplayFormat);
        }
    }

    /// <summary>
    /// Each branch checks the connection state first, so a port that is already connected is not
    /// connected again, and a closed port is not closed again.
    /// </summary>
    private void ToggleStatusChangeConnection(bool applicationLogValue)
    {
        if (applicationLogValue)
        {
            if (!cgateService.IsStatusChangeCoonected)
                _ = cgateService.ConnectStatusChangePortAsync();
        }
        else
        {
            if (cgateService.IsStatusChangeCoonected)
                cgateService.DisconnectStatusChangePort();
        }
    }

    /// <summary>
    /// Reads Current, so unsaved edits are included. InitialiseFromSettings must have filled every
    /// wrapper first, or this throws a NullReferenceException.
    /// </summary>
    public CBusSettings GetCBusSettings()
    {
        return new CBusSettings()
        {
            LiveLevels = LiveLevels.Current,
            ApplicationLog = ApplicationLog.Current,
            AllowUserDefinedApplicationCreation = AllowUserDefinedApplication.Current,
            AllowLegacyApplicationCreation = AllowULegacyApplication.Current,
            TagDisplayFormat = TagDisplayFormat.Current
        };
    }

    protected override void Dispose(bool disposing)
    {
        // Makes a second Dispose call do nothing, so the disposables and the base are released
        // only once.
        if (disposed)
        {
            return;
        }

        if (disposing)
        {
            disposables.Dispose();
        }

        base.Dispose(disposing);
        disposed = true;
    }

    #endregion
}
