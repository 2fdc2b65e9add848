namespace IxneNor.CBus.Commission.Services;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;

using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;

using Microsoft.Win32;
using Splat;

/// <summary>
/// The <see cref="DialogService"/> class
/// </summary>
public class DialogService : BaseService, IDialogService
{
    private readonly ISchedulerService schedulerservice;    
    private WaitDialogWindow? waitdialog;
    private ImportProjectFile? importProjectListsdialog;

    public DialogService() : base()
    {
        // Resolved once at construction, so ISchedulerService must be registered with Splat before
        // this service is created. The null-forgiving operator only hides a missing registration
        // until the first async dialog.
        this.schedulerservice = Splat.Locator.Current.GetService<ISchedulerService>()!;
    }

    /// <summary>
    /// Closes the open wait dialog. No action if there is no wait dialog open.
    /// </summary>
    public void HideWaitDialog()
    {
        if (this.waitdialog == null)
        {
            return;
        }

        this.waitdialog.Close();
        // Cleared after Close because a closed WPF window cannot be shown again. The next
        // ShowWaitDialog then creates a new one.
        this.waitdialog = null;
    }

    /// <summary>
    /// Shows a confirmation dialog to the user.
    /// </summary>
    /// <param name="caption">The caption.</param>
    /// <param name="message">The message.</param>
    /// <param name="defaultbutton"></param>
    /// <param name="options"></param>
    public async Task<DialogResult> ShowConfirmationDialogAsync(string caption, string message, DialogButton defaultbutton, DialogOptions? options = null)
    {
        DialogButton[] buttons = new DialogButton[] { DialogButton.Yes, DialogButton.No };

        // ConfigureAwait(true) resumes on the captured context, so callers can touch UI state
        // after awaiting the result.
        return await this.ShowCustomDialogAsync(Common.Confirmation, caption, message, buttons, defaultbutton, DialogType.Confirmation, options).ConfigureAwait(true);
    }

    /// <summary>
    /// Shows the custom dialog asynchronously to the user.
    /// </summary>
    /// <param name="title">The title.</param>
    /// <param name="caption">The caption.</param>
    /// <param name="message">The message.</param>
    /// <param name="buttons">The buttons.</param>
    /// <param name="defaultbutton">The defaultbutton.</param>
    /// <param name="icon">The icon.</param>
    /// <param name="options">The options.</param>
    public async Task<DialogResult> ShowCustomDialogAsync(string title, string caption, string message, DialogButton[] buttons, DialogButton defaultbutton, DialogType icon, DialogOptions? options = null)
    {
        this.Log.Trace("Entered ShowCustomDialogAsync");

        try
        {
            // Passes the main window as owner. The owner overload below lets a caller attach an
            // error dialog to another window instead.
            return await this.ShowCustomDialogAsync(title, caption, message, buttons, defaultbutton, icon, options, Application.Current.MainWindow);
        }
        catch (Exception ex)
        {
            this.Log.Error(ex, "Error in ShowConfirmationDialogAsync");
            return new DialogResult() { Reason = DialogReason.Cancel };
        }
        finally
        {
            this.Log.Trace("Exited ShowCustomDialogAsync");
        }
    }

    private async Task<DialogResult> ShowCustomDialogAsync(string title, string caption, string message, DialogButton[] buttons, DialogButton defaultbutton, DialogType icon, DialogOptions? options, Window? owner)
    {
        try
        {
            // Identical dialogs are suppressed only for single-button (or null-button) dialogs
            // whose title, caption and message all match an open window. A suppressed call returns
            // Cancel at once and logs the caller's stack. Dialogs with two or more buttons are
            // always shown, even when an identical one is open.
            if (Application.Current.Windows.OfType<MessageDialogWindow>().Any(x => x.CaptionTextBlock.Text.Equals(caption) && x.MessageTextBox.Text.Equals(message) && x.Title.Equals(title)) && (buttons == null || buttons?.Count() <= 1))
            {
                this.Log.Error("Called from: " + Environment.StackTrace);

                return new DialogResult() { Reason = DialogReason.Cancel };
            }

            // A null owner falls back to the main window, so every message dialog is owned by some
            // window.
            MessageDialogWindow dialog = new (title, caption, message, buttons, defaultbutton, icon, options) { Owner = owner ?? Application.Current.MainWindow };

            // ShowDialog blocks inside the dispatcher scheduler, so awaiting the observable
            // completes only when the window closes. If the scheduler service was never
            // registered, this line throws and the catch turns it into Cancel.
            await Observable.Start(() => { dialog.ShowDialog(); }, this.schedulerservice.Dispatcher);

            return dialog.Result;
        }
        catch (Exception e)
        {
            this.Log.Error(e, "Error in ShowConfirmationDialogAsync");

            // Callers never see an exception from showing a dialog. Any failure comes back as a
            // Cancel result, which they cannot tell apart from the user cancelling.
            return new DialogResult() { Reason = DialogReason.Cancel };
        }
        finally
        {
            this.Log.Trace("Exited ShowCustomDialogAsync");
        }
    }

    /// <summary>
    /// Shows the custom dialog to the user.
    /// </summary>
    /// <param name="title">The title.</param>
    /// <param name="caption">The caption.</param>
    /// <param name="message">The message.</param>
    /// <param name="buttons">The buttons.</param>
    /// <param name="defaultbutton">The defaultbutton.</param>
    /// <param name="icon">The icon.</param>
    /// <param name="options">The options.</param>
    public DialogResult ShowCustomDialog(string title, string caption, string message, DialogButton[] buttons, DialogButton defaultbutton, DialogType icon, DialogOptions? options = null)
    {
        this.Log.Trace("Entered ShowCustomDialog");

        try
        {
            // Same suppression rule as the async path.
            if (Application.Current.Windows.OfType<MessageDialogWindow>().Any(x => x.CaptionTextBlock.Text.Equals(caption) && x.MessageTextBox.Text.Equals(message) && x.Title.Equals(title)) && (buttons == null || buttons?.Count() <= 1))
            {
                this.Log.Error("Called from: " + Environment.StackTrace);

                return new DialogResult() { Reason = DialogReason.Cancel };
            }

            // Runs on the calling thread and blocks it until the dialog closes. The window is
            // created here, so this has to be the UI thread.
            MessageDialogWindow dialog = new(title, caption, message, buttons, defaultbutton, icon, options) { Owner = Application.Current.MainWindow };
            dialog.ShowDialog();

            return dialog.Result;
        }
        catch (Exception e)
        {
            this.Log.Error(e, "Error in ShowCustomDialog");

            return new DialogResult() { Reason = DialogReason.Cancel };
        }
        finally
        {
            this.Log.Trace("Exited ShowCustomDialog");
        }
    }

    /// <summary>
    /// Shows a error dialog to the user.
    /// </summary>
    /// <param name="caption">The caption.</param>
    /// <param name="message">The message.</param>
    /// <param name="options"></param>
    public async Task<DialogResult> ShowErrorDialogAsync(string caption, string message, DialogOptions? options = null)
    {
        DialogButton[] buttons = new DialogButton[] { DialogButton.Ok };

        return await this.ShowCustomDialogAsync(Common.Error, caption, message, buttons, DialogButton.Ok, DialogType.Error, options).ConfigureAwait(true);
    }

    public async Task<DialogResult> ShowErrorDialogAsync(string caption, string message, DialogOptions options, Window owner)
    {
        DialogButton[] buttons = new DialogButton[] { DialogButton.Ok };

        return await this.ShowCustomDialogAsync(Common.Error, caption, message, buttons, DialogButton.Ok, DialogType.Error, options, owner).ConfigureAwait(true);
    }

    /// <summary>
    /// Shows the error with continue dialog to the user.
    /// </summary>
    /// <param name="caption">The caption.</param>
    /// <param name="message">The message.</param>
    /// <param name="options"></param>
    public async Task<bool> ShowErrorWithContinueDialogAsync(string caption, string message, DialogOptions? options = null)
    {
        // Two buttons, so this dialog is never suppressed as a duplicate. Cancel is the default
        // button.
        DialogButton[] buttons = new DialogButton[] { DialogButton.Continue, DialogButton.Cancel };
        DialogResult? result = await this.ShowCustomDialogAsync(Common.Error_ContinueOrAbort, caption, message, buttons, DialogButton.Cancel, DialogType.Error, options).ConfigureAwait(true);

        // Only the continue reason counts as true. Cancel, closing the window, a suppressed
        // duplicate or a failure all give false.
        return result?.Reason == DialogReason.Continue;
    }

    /// <summary>
    /// Shows the error with retry/exit dialog to the user.
    /// </summary>
    /// <param name="caption">The caption.</param>
    /// <param name="message">The message.</param>
    /// <param name="options"></param>
    public async Task<bool> ShowErrorWithRetryExitDialogAsync(string caption, string message, DialogOptions? options = null)
    {
        DialogButton[] buttons = new DialogButton[] { DialogButton.Retry, DialogButton.Exit };
        DialogResult? result = await this.ShowCustomDialogAsync(Common.Error, caption, message, buttons, DialogButton.Exit, DialogType.Error, options).ConfigureAwait(true);

        // Only the retry reason gives true. Exit, a failure or a suppressed dialog give false.
        return result?.Reason == DialogReason.Retry;
    }

    /// <summary>
    /// Shows a information dialog to the user.
    /// </summary>
    /// <param name="caption">The caption.</param>
    /// <param name="message">The message.</param>
    /// <param name="options"></param>
    public async Task<DialogResult> ShowInformationDialogAsync(string caption, string message, DialogOptions? options = null)
    {
        DialogButton[] buttons = new DialogButton[] { DialogButton.Ok };

        return await this.ShowCustomDialogAsync(Common.Information, caption, message, buttons, DialogButton.Ok, DialogType.Information, options).ConfigureAwait(true);
    }

    /// <summary>
    /// Shows a browse dialog.
    /// </summary>
    /// <param name="options">The options of the browse dialog.</param>
    public bool ShowOpenFileDialog(FileDialogOptions options)
    {
        if (options == null)
        {
            // Unlike the message dialogs, the file dialogs throw on bad input instead of returning
            // a result.
            throw new ArgumentNullException("options");
        }

        // The FileDialog doesn't seem to handle filenames and default+initial directories properly
        // if you always set the FileName, so if the FileName is an empty string then use
        // InitialDirectory, otherwise use the directory name part of the filename
        string? initialdir = String.IsNullOrWhiteSpace(options.FileName) ? options.InitialDirectory : System.IO.Path.GetDirectoryName(options.FileName);
        // Only the file name part is passed, and the folder goes into InitialDirectory. For
        // example, "C:\data\plan.xml" gives InitialDirectory "C:\data" and FileName "plan.xml".
        string file = String.IsNullOrWhiteSpace(options.FileName) ? String.Empty : System.IO.Path.GetFileName(options.FileName);

        OpenFileDialog ofd = new()
        {
            AddExtension = options.AddExtension,
            CheckFileExists = options.CheckFileExists,
            CheckPathExists = options.CheckPathExists,
            DefaultExt = options.DefaultExt,
            FileName = file,
            Filter = options.Filter,
            FilterIndex = options.FilterIndex,
            InitialDirectory = initialdir,
            Multiselect = options.Multiselect,
            Title = options.Title
        };

        bool? result = ofd.ShowDialog();

        // ShowDialog returns a nullable bool. Only an explicit true counts, and options is changed
        // only then.
        if (result.HasValue && result.Value)
        {
            // FileName is the first selection. FileNames holds every selected path when
            // Multiselect is on.
            options.FileName = ofd.FileName;
            options.FileNames = ofd.FileNames;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows a safety warning dialog to the user.
    /// </summary>
    /// <param name="caption">The caption.</param>
    /// <param name="message">The message.</param>
    /// <param name="options"></param>
    public async Task<DialogResult> ShowSafetyWarningDialogAsync(string caption, string message, DialogOptions? options = null)
    {
        DialogButton[] buttons = new DialogButton[] { DialogButton.Ok };

        return await this.ShowCustomDialogAsync(Common.Safety, caption, message, buttons, DialogButton.Ok, DialogType.Safety, options).ConfigureAwait(true);
    }

    /// <summary>
    /// Shows a save dialog.
    /// </summary>
    /// <param name="options">The options of the save dialog.</param>
    public bool ShowSaveFileDialog(FileDialogOptions options)
    {
        if (options == null)
        {
            throw new ArgumentNullException("options");
        }

        SaveFileDialog sfd = new()
        {
            AddExtension = options.AddExtension,
            CheckPathExists = options.CheckPathExists,
            CreatePrompt = options.CreatePrompt,
            DefaultExt = options.DefaultExt,
            FileName = options.FileName,
            Filter = options.Filter,
            FilterIndex = options.FilterIndex,
            InitialDirectory = options.InitialDirectory,
            OverwritePrompt = options.OverwritePrompt,
            Title = options.Title
        };

        // A null result counts as false, so a dismissed dialog leaves options untouched.
        if (sfd.ShowDialog().GetValueOrDefault())
        {
            options.FileName = sfd.FileName;
            // FilterIndex is written back so the caller can tell which filter, and so which
            // format, the user picked.
            options.FilterIndex = sfd.FilterIndex;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows a success dialog to the user.
    /// </summary>
    /// <param name="caption">The caption.</param>
    /// <param name="message">The message.</param>
    /// <param name="options"></param>
    public async Task<DialogResult> ShowSuccessDialogAsync(string caption, string message, DialogOptions? options = null)
    {
        DialogButton[] buttons = new DialogButton[] { DialogButton.Ok };

        return await this.ShowCustomDialogAsync(Common.Success, caption, message, buttons, DialogButton.Ok, DialogType.Success, options).ConfigureAwait(true);
    }

    /// <summary>
    /// Shows the wait dialog with the spinner to the user. No action if there is a wait dialog open already. If a new message is set, the text will be changed anyway.
    /// </summary>
    /// <param name="caption">The caption.</param>
    /// <param name="message">The message.</param>
    public void ShowWaitDialog(string caption, string message)
    {
        // Only one wait dialog exists at a time. While it is open, later calls just replace its
        // text.
        if (!this.IsWaitDialogActive)
        {
            this.waitdialog = new WaitDialogWindow(caption, message) { Owner = Application.Current.MainWindow };
            // Show is non-modal, so the caller keeps running until HideWaitDialog is called.
            this.waitdialog.Show();
        }
        else
        {
            // Not null here, because IsWaitDialogActive checks exactly that field.
            this.waitdialog.SetText(caption, message);
        }
    }

    /// <summary>
    /// Returns true when the waitdialog is open
    /// </summary>
    public bool IsWaitDialogActive
    {
        get => this.waitdialog != null;
    }

    public void ShowImportedProjectListsDialog(string caption, List<string> projectlist)
    {
        // Only the first call creates and shows the window. While the field is set, later calls do
        // nothing, whatever list they pass.
        if (this.importProjectListsdialog == null)
        {
            this.importProjectListsdialog = new ImportProjectFile() { Owner = Application.Current.MainWindow };
            this.importProjectListsdialog.SetProjectLists(projectlist);
            this.importProjectListsdialog.Show();
        }
    }

    /// <summary>
    /// Shows a warning dialog to the user.
    /// </summary>
    /// <param name="caption">The caption.</param>
    /// <param name="message">The message.</param>
    /// <param name="options"></param>
    public async Task<DialogResult> ShowWarningDialogAsync(string caption, string message, DialogOptions? options = null)
    {
        DialogButton[] buttons = new DialogButton[] { DialogButton.Ok };

        return await this.ShowCustomDialogAsync(Common.Warning, caption, message, buttons, DialogButton.Ok, DialogType.Warning, options).ConfigureAwait(true);
    }
}
