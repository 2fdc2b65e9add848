/*
 * Shows the controller sync conflict and duplicate-item windows as modal dialogs owned by the
 * caller's window. Each method turns the window's nullable result into a DialogResult reason and
 * logs its entry and exit. A failure while building or showing a window is logged and reported as
 * DialogReason.None.
 */
using System.Windows;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Services;
using Splat;

namespace IxneNor.CBus.Commission.Services
{
	public class ControllerSyncDialogService : BaseService, IControllerSyncDialogService
	{
		private ISchedulerService schedulerservice;

		public ControllerSyncDialogService()
		{
			schedulerservice = Locator.Current.GetService<ISchedulerService>();
		}

		public DialogResult ShowResolveConflictWindow(Window parentWindow, ControllerSyncConflictResolveViewModel viewModel)
		{
			Log.Trace("Entered ShowResolveConflictWindow");
			try
			{
				var dialogWindow = new ControllerSyncConflictResolveWindow
				{
					ViewModel = viewModel,
					Owner = parentWindow
				};

				// ShowDialog blocks until the window closes. Setting Owner keeps the dialog tied
				// to the parent window while it is open.
				var result = dialogWindow.ShowDialog();
				// The nullable ShowDialog result maps null to None, false to Cancel and true (the
				// window's Continue button) to Continue.
				var reason = result switch
				{
					null => DialogReason.None,
					false => DialogReason.Cancel,
					true => DialogReason.Continue,
				};

				return new DialogResult
				{
					Reason = reason
				};
			}
			catch (System.Exception e)
			{
				// The exception is not rethrown, so callers cannot tell a failure apart from a
				// window closed with a null result.
				Log.Error(e, "Error in ShowResolveConflictWindow");
				return new DialogResult
				{
					Reason = DialogReason.None
				};
			}
			finally
			{
				Log.Trace("Exited ShowResolveConflictWindow");
			}
		}
		public DialogResult ShowDuplicateWindow(Window parentWindow, ControllerSyncStatusUpdateViewModel viewModel)
		{
			Log.Trace("Entered ShowDuplicateWindow");
			try
			{
				var dialogWindow = new ControllerSyncDuplicateItemsWindow
				{
					ViewModel = viewModel,
					Owner = parentWindow
				};

				// Same mapping as the conflict window: null gives None, false gives Cancel and
				// true gives Continue.
				var result = dialogWindow.ShowDialog();
				var reason = result switch
				{
					null => DialogReason.None,
					false => DialogReason.Cancel,
					true => DialogReason.Continue,
				};

				return new DialogResult
				{
					Reason = reason
				};
			}
			catch (System.Exception e)
			{
				Log.Error(e, "Error in ShowDuplicateWindow");
				return new DialogResult
				{
					Reason = DialogReason.None
				};
			}
			finally
			{
				Log.Trace("Exited ShowDuplicateWindow");
			}
		}
	}
}
