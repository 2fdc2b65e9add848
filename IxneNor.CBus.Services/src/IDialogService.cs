using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows;

namespace IxneNor.CBus.Services
{
    /// <summary>
    /// Every Show*Async method returns a task, while ShowCustomDialog, ShowOpenFileDialog and
    /// ShowSaveFileDialog return their result directly, so the caller waits on those until the
    /// dialog closes. ShowWaitDialog and HideWaitDialog are void and used as a pair, and
    /// IsWaitDialogActive reports whether the modal wait dialog is showing.
    /// ShowErrorWithContinueDialogAsync and ShowErrorWithRetryExitDialogAsync give back a bool
    /// rather than a DialogResult. In the ShowErrorDialogAsync overload that takes an owner,
    /// options has no default, so null must be passed explicitly when only the owner matters.
    /// Everywhere else options defaults to null and can be left out. The wait,
    /// imported-project-list and file dialogs take no options.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Hides the wait dialog.
        /// </summary>
        void HideWaitDialog();
        /// <summary>
        /// Shows a confirmation dialog (Yes/No).
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="message">The message.</param>
        /// <param name="defaultbutton">The button that is selected by default when the dialog is shown.</param>
        /// <param name="options">Options that can be used to customize the result.</param>
        Task<DialogResult> ShowConfirmationDialogAsync(string caption, string message, DialogButton defaultbutton, DialogOptions options = null);
        /// <summary>
        /// Shows a dialog with custom buttons/actions (i.e. Yes/No/Retry/Cancel etc.)
        /// </summary>
        /// <param name="title">The text for the title of the dialog.</param>
        /// <param name="caption">The text for the main caption.</param>
        /// <param name="message">The text for the detailed message.</param>
        /// <param name="buttons">The buttons that can be selected for this dialog.</param>
        /// <param name="defaultbutton">The button that will be selected by default.</param>
        /// <param name="icon">The icon that will be displayed.</param>
        /// <param name="options">Options for the dialog</param>
        Task<DialogResult> ShowCustomDialogAsync(string title, string caption, string message, DialogButton[] buttons, DialogButton defaultbutton, DialogType icon, DialogOptions options = null);

        /// <summary>
        /// Show a dialog synchronously.
        /// </summary>
        DialogResult ShowCustomDialog(string title, string caption, string message, DialogButton[] buttons, DialogButton defaultbutton, DialogType icon, DialogOptions options = null);

        /// <summary>
        /// Shows the error dialog async.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="message">The message.</param>
        /// <param name="options">The options.</param>
        Task<DialogResult> ShowErrorDialogAsync(string caption, string message, DialogOptions options = null);
        /// <summary>
        /// Shows the error dialog as child of an owner async.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="message">The message.</param>
        /// <param name="options">The options.</param>
        /// <param name="owner">The owner.</param>
        Task<DialogResult> ShowErrorDialogAsync(string caption, string message, DialogOptions options, Window owner);

        /// <summary>
        /// Shows the error dialog with continue async.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="message">The message.</param>
        /// <param name="options">The options.</param>
        Task<bool> ShowErrorWithContinueDialogAsync(string caption, string message, DialogOptions options = null);

        /// <summary>
        /// Shows the error with retry exit dialog async.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="message">The message.</param>
        /// <param name="options">The options.</param>
        Task<bool> ShowErrorWithRetryExitDialogAsync(string caption, string message, DialogOptions options = null);

        /// <summary>
        /// Shows an information dialog.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="message">The message.</param>
        /// <param name="options">The options.</param>
        Task<DialogResult> ShowInformationDialogAsync(string caption, string message, DialogOptions options = null);

        /// <summary>
        /// Shows the open file dialog.
        /// </summary>
        /// <param name="options">The options.</param>
        bool ShowOpenFileDialog(FileDialogOptions options);

        /// <summary>
        /// Displays the warning dialog when there is a potential safety issue.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="message">The message.</param>
        /// <param name="options">The options.</param>
        Task<DialogResult> ShowSafetyWarningDialogAsync(string caption, string message, DialogOptions options = null);

        /// <summary>
        /// Shows the save file dialog.
        /// </summary>
        /// <param name="options">The options.</param>
        bool ShowSaveFileDialog(FileDialogOptions options);

        /// <summary>
        /// Shows a success dialog; it takes the same caption, message and options as the
        /// information and warning dialogs.
        /// </summary>
        Task<DialogResult> ShowSuccessDialogAsync(string caption, string message, DialogOptions options = null);

        /// <summary>
        /// Shows the wait dialog.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="message">The message.</param>
        void ShowWaitDialog(string caption, string message);

        /// <summary>
        /// Checks the status of the modal wait dialog.
        /// </summary>
        bool IsWaitDialogActive { get; }

        /// <summary>
        /// Synchronous and void, so no result is returned; projectlist must be a List, not any
        /// sequence.
        /// </summary>
        void ShowImportedProjectListsDialog(string caption, List<string> projectlist);

        /// <summary>
        /// Shows a warning dialog.
        /// </summary>
        /// <param name="caption">The caption.</param>
        /// <param name="message">The message.</param>
        /// <param name="options">The options.</param>
        Task<DialogResult> ShowWarningDialogAsync(string caption, string message, DialogOptions options = null);
    }
}
