/*
 * Runs a push to, or a retrieve from, a controller for one network and group, gated by a
 * controller authentication dialog. Each operation shows the authentication window modally. Only
 * when that dialog is accepted, authentication succeeded and an HttpClient exists does it start
 * the transfer through the sync status view model and show the status window modally. The two
 * methods differ only in calling ExecutePushAsync or ExecutePullAsync.
 */
namespace IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System;
using System.Windows;

/// <summary>
/// This class handles push &amp; retrieve based on list generated
/// </summary>
internal class ObjectSyncControlHandler : PropertyErrorHandler
{
    private int NetworkAddress { get; }

    private int GroupNumber { get; }

    /// <summary>
    /// The network address and group number are fixed for each handler and passed to every transfer
    /// it starts.
    /// </summary>
    internal ObjectSyncControlHandler(int networkAddress, int groupNumber)
    {
        this.NetworkAddress = networkAddress;
        this.GroupNumber = groupNumber;
    }

    internal void ExecuteTransferOperation(Window parentWindow, CBusDeviceGroup cBusDeviceGroup)
    {
        var cBusControllerAuthenticationModel = new CBusControllerAuthenticationViewModel(cBusDeviceGroup);
        var controllerSyncStatusUpdateViewModel = new ControllerSyncStatusUpdateViewModel(cBusDeviceGroup.DisplayName);
        // Built before the try so it already exists when the transfer starts; it is shown only if
        // authentication passes.
        var controllerSyncStatusUpdateWindow = new ControllerSyncStatusUpdateWindow
        {
            ViewModel = controllerSyncStatusUpdateViewModel,
            Owner = parentWindow
        };
#pragma warning disable IDE0305
        try
        {
            // Show controller Authentication Window
            var controllerAuthenticationWindow = new CBusControllerAuthenticationWindow
            {
                ViewModel = cBusControllerAuthenticationModel,
                Owner = parentWindow
            };

            if (controllerAuthenticationWindow.ShowDialog() is true && cBusControllerAuthenticationModel.IsAuthenticatedSuccessfully && cBusControllerAuthenticationModel.HttpClient != null)
            {
                // Assigned before the push starts, so the view model already holds its window when
                // the transfer begins.
                controllerSyncStatusUpdateViewModel.WindowHandler = controllerSyncStatusUpdateWindow;
                // The returned task is not awaited. The push proceeds asynchronously while the
                // status dialog below blocks until it is closed.
                controllerSyncStatusUpdateViewModel.ExecutePushAsync(cBusControllerAuthenticationModel, this.NetworkAddress, this.GroupNumber);

                // Show the controller Sync Status Update window
                controllerSyncStatusUpdateWindow.ShowDialog();
            }
        }
        catch (Exception ex)
        {
            // Any failure in either dialog or in starting the push is logged and shown in a
            // message box instead of propagating.
            this.Log.Error(ex);
            MessageBox.Show(ex.Message);
        }
        finally
        {
            // Runs in every case, including a cancelled or failed authentication, and only after
            // the status window has closed. The client cannot be relied on once
            // ExecuteTransferOperation returns.
            cBusControllerAuthenticationModel?.HttpClient?.Dispose();
        }
#pragma warning restore IDE0305
    }

    internal void ExecuteRetrieveOperation(Window parentWindow, CBusDeviceGroup cBusDeviceGroup)
    {
        var cBusControllerAuthenticationModel = new CBusControllerAuthenticationViewModel(cBusDeviceGroup);
        var controllerSyncStatusUpdateViewModel = new ControllerSyncStatusUpdateViewModel(cBusDeviceGroup.DisplayName);
        var controllerSyncStatusUpdateWindow = new ControllerSyncStatusUpdateWindow
        {
            ViewModel = controllerSyncStatusUpdateViewModel,
            Owner = parentWindow
        };
#pragma warning disable IDE0305
        try
        {
            // Show controller Authentication Window
            var controllerAuthenticationWindow = new CBusControllerAuthenticationWindow
            {
                ViewModel = cBusControllerAuthenticationModel,
                Owner = parentWindow
            };

            if (controllerAuthenticationWindow.ShowDialog() is true && cBusControllerAuthenticationModel.IsAuthenticatedSuccessfully && cBusControllerAuthenticationModel.HttpClient != null)
            {
                controllerSyncStatusUpdateViewModel.WindowHandler = controllerSyncStatusUpdateWindow;
                // Same flow as the push path, but starts ExecutePullAsync with the authenticated
                // model.
                controllerSyncStatusUpdateViewModel.ExecutePullAsync(cBusControllerAuthenticationModel, this.NetworkAddress, this.GroupNumber);

                // Show the controller Sync Status Update window
                controllerSyncStatusUpdateWindow.ShowDialog();
            }
        }
        catch (Exception ex)
        {
            this.Log.Error(ex);
            MessageBox.Show(ex.Message);
        }
        finally
        {
            // As in the push path, the client is disposed after the status window closes or after
            // authentication is abandoned.
            cBusControllerAuthenticationModel?.HttpClient?.Dispose();
        }
#pragma warning restore IDE0305
    }
}
