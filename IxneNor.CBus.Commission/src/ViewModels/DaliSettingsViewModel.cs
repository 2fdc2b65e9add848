/*
 * Holds the DALI part of the application settings. That part has one flag, saying whether a
 * reconcile moves the short address. InitialiseFromSettings wraps the saved value in a Setting,
 * and GetDaliSettings returns its Current value as a new DaliSettings. The settings service is
 * taken from the constructor, or from the Splat locator when the argument is null.
 */
using static Splat.DependencyResolverMixins;
using System.Reactive.Disposables;
using ReactiveUI;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels;

public class DaliSettingsViewModel : ValidatableViewModel
{
    bool disposed = false;
    Setting<bool> reconcileMovesShortAddress;
    private readonly ISettingsService settingsService;
    private readonly CompositeDisposable disposables = [];

    public DaliSettingsViewModel(ISettingsService settingssvc = null)
    {
        Log.Trace("Entered constructor (DaliSettingsViewModel)");
        this.settingsService = settingssvc ?? Splat.Locator.Current.GetService<ISettingsService>();
        Log.Trace("Exited constructor (DaliSettingsViewModel)");
    }

    public Setting<bool> ReconcileMovesShortAddress
    {
        get => reconcileMovesShortAddress;
        set
        {
            _ = this.RaiseAndSetIfChanged(ref reconcileMovesShortAddress, value);
            // Set to true on every assignment, including the one made by InitialiseFromSettings.
            IsModified = true;
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Guards against a second Dispose call.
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

    internal void InitialiseFromSettings()
    {
        ApplicationSettings appsettings = settingsService.Settings;
        if (appsettings != null)
        {
            // Skipped when the service has no settings. The field then stays null, and
            // GetDaliSettings would throw.
            ReconcileMovesShortAddress = new Setting<bool>(appsettings.DaliSettings.ReconcileMovesShortAddress);
        }
    }

    public DaliSettings GetDaliSettings()
    {
        return new DaliSettings()
        {
            ReconcileMovesShortAddress = ReconcileMovesShortAddress.Current
        };
    }
}
