/*
 * Coordinates the settings screen. Three child view models (general, C-Bus and DALI) are built
 * with the same services and filled from the stored settings. Their modified streams are merged
 * into one flag. That flag enables Apply and Cancel and is reported by HasUnsavedChanges. Apply
 * builds a full ApplicationSettings from the children, saves it, reloads the children and
 * reconfigures logging. Cancel, Discard and Reset each reload the children from the service, after
 * reset in the case of Reset.
 */
using static Splat.DependencyResolverMixins;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using ReactiveUI;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels;

public class SettingsViewModel : BaseViewModel
{
    private readonly IDialogService dialogservice;
    private readonly ISettingsService settingsservice;
    private readonly GeneralSettingsViewModel generalSettingsViewModel;
    
    private readonly CBusSettingsViewModel cbusSettingsViewModel;
    private readonly DaliSettingsViewModel daliSettingsViewModel;
    private bool hasunsavedchanges = false;


    public SettingsViewModel(IDialogService dialogsvc = null, ISettingsService settingssvc = null, ICGateService cGatesvc = null)
    {
        Log.Trace("Entered constructor (SettingsViewModel)");
        this.dialogservice = dialogsvc ?? Splat.Locator.Current.GetService<IDialogService>();
        this.settingsservice = settingssvc ?? Splat.Locator.Current.GetService<ISettingsService>();

        // The raw constructor arguments are passed on, so each child resolves any null service
        // itself.
        generalSettingsViewModel = new GeneralSettingsViewModel(dialogsvc, settingssvc);
        generalSettingsViewModel.InitialiseFromSettings();

        cbusSettingsViewModel = new CBusSettingsViewModel(dialogsvc, settingssvc, cGatesvc);
        cbusSettingsViewModel.InitialiseFromSettings();
            
        daliSettingsViewModel = new DaliSettingsViewModel(settingssvc);
        daliSettingsViewModel.InitialiseFromSettings();

        // Merge does not combine the three streams. Whichever child emitted last decides the
        // value. Each value is inverted, stored as hasunsavedchanges, and used as the can-execute
        // for Apply and Cancel.
        IObservable<bool> isNotValid = generalSettingsViewModel
            .CreateSettingsModifiedObservable()
            .Merge(cbusSettingsViewModel
                .CreateSettingsModifiedObservable())
            .Merge(daliSettingsViewModel
                .CreateSettingsModifiedObservable())
            .Do(x => hasunsavedchanges = !x)
            .Select(x => !x);

        Apply = ReactiveCommand.CreateFromTask(ExecuteApply, isNotValid);
        Cancel = ReactiveCommand.CreateFromTask(ExecuteCancel, isNotValid);
        // Reset can always run.
        Reset = ReactiveCommand.CreateFromTask(ExecuteReset, Observable.Return(true));
        Log.Trace("Exited constructor (SettingsViewModel)");
    }

    #region Properties


    public GeneralSettingsViewModel GeneralSettingsViewModel
    {
        get
        {
            return generalSettingsViewModel;
        }
    }

    public CBusSettingsViewModel CBusSettingsViewModel
    {
        get
        {
            return cbusSettingsViewModel;
        }
    }

    public DaliSettingsViewModel DaliSettingsViewModel
    {
        get
        {
            return daliSettingsViewModel;
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// Reloads the children but leaves their IsModified flags as InitialiseFromSettings set them.
    /// </summary>
    public void Discard()
    {
        generalSettingsViewModel.InitialiseFromSettings();
        cbusSettingsViewModel.InitialiseFromSettings();
        daliSettingsViewModel.InitialiseFromSettings();
    }
    #endregion

    /// <summary>
        /// Command to apply the setting changes.
        /// </summary>
    public ReactiveCommand<Unit, Unit> Apply { get; private set; }

    private async Task ExecuteApply()
    {
        Log.Trace("Entered ExecuteApply");
        try
        {
            // CGate settings are not edited here, so the values already held by the service are
            // carried over unchanged.
            ApplicationSettings newsettings = new()
            {
                General = this.generalSettingsViewModel.GetApplicationSettings(),
                CBusSettings = this.cbusSettingsViewModel.GetCBusSettings(),
                DaliSettings = this.daliSettingsViewModel.GetDaliSettings(),
                CGate = this.settingsservice.Settings.CGate
            };

            await settingsservice.Save(newsettings);
            // Each reload sets IsModified to true through the property setters, so it is cleared
            // straight afterwards. Without that, the screen would still look modified after
            // saving.
            generalSettingsViewModel.InitialiseFromSettings();
            generalSettingsViewModel.IsModified = false;
            cbusSettingsViewModel.InitialiseFromSettings();
            cbusSettingsViewModel.IsModified = false;
            daliSettingsViewModel.InitialiseFromSettings();
            daliSettingsViewModel.IsModified = false;
            // Runs after saving so that a changed log level takes effect.
            settingsservice.ReconfigureLogging();

        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error in ExecuteApply");
        }
        finally
        {
            Log.Trace("Exited ExecuteApply");
        }
    }

    /// <summary>
    /// Command to discard the setting changes and close the view.
    /// </summary>
    public  ReactiveCommand<Unit, Unit> Cancel { get; private set; }

    private async Task ExecuteCancel()
    {
        Log.Trace("Entered ExecuteCancel");
        try
        {
            DialogResult result = await dialogservice.ShowConfirmationDialogAsync(Language.AppSettings.Confirmation_CancelCaption, Language.AppSettings.Confirmation_CancelMessage, DialogButton.YesNo);

            // A null result counts as No. On Yes, the children are reloaded from the stored
            // settings, which drops the edits.
            if (result?.Reason == DialogReason.Yes)
            {
                generalSettingsViewModel.InitialiseFromSettings();
                cbusSettingsViewModel.InitialiseFromSettings();
                daliSettingsViewModel.InitialiseFromSettings();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error in ExecuteCancel");
        }
        finally
        {
            Log.Trace("Exited ExecuteCancel");
        }
    }

    /// <summary>
    /// Command to reset the setting values and close the view.
    /// </summary>
    public ReactiveCommand<Unit, Unit> Reset { get; private set; }

    private async Task ExecuteReset()
    {
        Log.Trace("Entered ExecuteReset");
        try
        {
            DialogResult result = await dialogservice.ShowConfirmationDialogAsync(Language.AppSettings.Confirmation_ResetCaption, Language.AppSettings.Confirmation_ResetMessage, DialogButton.OkCancel);

            // Reset and reload happen only when the dialog result is Yes.
            if (result?.Reason == DialogReason.Yes)
            {
                // Stored settings are reset before the children reload them, so the children show
                // the reset values.
                await settingsservice.ResetAndSave();

                generalSettingsViewModel.InitialiseFromSettings();
                cbusSettingsViewModel.InitialiseFromSettings();
                daliSettingsViewModel.InitialiseFromSettings();
                settingsservice.ReconfigureLogging();
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error in ExecuteReset");
        }
        finally
        {
            Log.Trace("Exited ExecuteReset");
        }
    }

    /// <summary>
    /// False until the merged stream first emits, and after that the last value it produced.
    /// </summary>
    public override bool HasUnsavedChanges()
    {
        return hasunsavedchanges;
    }
    
}
