/*
 * Shows the conflict-resolution and duplicate windows for controller sync, each owned by a parent
 * WPF Window and bound to its own view model, returning a DialogResult.
 */
using System.Windows;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.Interfaces;

public interface IControllerSyncDialogService
{
    DialogResult ShowResolveConflictWindow(Window parentWindow, ControllerSyncConflictResolveViewModel viewModel);
    DialogResult ShowDuplicateWindow(Window parentWindow, ControllerSyncStatusUpdateViewModel viewModel);
}
