/*
 * Drives adding and editing applications on a network, either through dialogs or inline by name.
 * ExecuteShowAddDialog and ExecuteShowEditDialog open modal windows and report the chosen address,
 * or whether the edit was confirmed. ExecuteAdd validates a name with ValidateApplicationAdd and
 * takes the first free address. It then offers to rename same-address applications on bridged
 * networks so they match, and finally creates the application. Validation results are kept in the
 * inherited IsValid and ErrorDescription for the caller to read.
 */
namespace IxneNor.CBus.Commission.Classes;

using CGate.CommandApi;
using PropertyEditor;
using PropertyEditor.Model.Devices;
using Services;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ViewModels;
using Views;
using Splat;
using Language = Language.Networks;

internal class ObservableApplicationPropertyEditorControlHandler : PropertyErrorHandler
{
    private readonly INetworkService networkService;
    private readonly IDialogService dialogService;
    /// <summary>
    /// Forwarded to every NewApplicationViewModel this handler creates.
    /// </summary>
    private readonly bool onlyLightingRangeApplicationSupported;

    /// <summary>
    /// Services passed in take precedence; null ones are resolved from the Splat locator.
    /// </summary>
    internal ObservableApplicationPropertyEditorControlHandler(bool lightingRangeApplicationSupported, INetworkService? nsvc = null, IDialogService? dsvc = null)
    {
        this.networkService = nsvc ?? Splat.Locator.Current.GetService<INetworkService>();
        this.dialogService = dsvc ?? Splat.Locator.Current.GetService<IDialogService>();
        this.onlyLightingRangeApplicationSupported = lightingRangeApplicationSupported;
    }

    internal int? ExecuteShowAddDialog(Window parentWindow, int networkAddress)
    {
        // The dialog is offered only when the network has a free application address. Otherwise an
        // error dialog is started without waiting for it, and null is returned.
        if (this.networkService.GetAvailableApplicationAddresses(networkAddress).Any())
        {
            var window = new NewApplicationWindow
            {
                ViewModel = new(null, this.dialogService, this.networkService, networkAddress, this.onlyLightingRangeApplicationSupported),
                Owner = parentWindow
            };

            var result = window.ShowDialog();

            if (result is true)
            {
                // Returns the address chosen in the dialog; a cancelled or closed dialog gives
                // null.
                var address = window.ViewModel!.ApplicationAddress!;
                return Convert.ToInt32(address);
            }
        }
        else
        {
            _ = this.dialogService.ShowErrorDialogAsync(Language.Error_NoAvailableApplicationAddressesCaption, Language.Error_NoAvailableApplicationAddresses);
        }

        return null;
    }

    internal bool ExecuteShowEditDialog(Window parentWindow, int networkAddress, int applicationAddressToEdit)
    {
        bool? result = false;

        try
        {
            var application = this.networkService.LookupApplication(networkAddress, applicationAddressToEdit);

            // A missing application is raised as an exception so the catch below logs it and the
            // method returns false.
            if (application is null)
            {
                throw new ArgumentException($"The provided application at path {networkAddress}/{applicationAddressToEdit} is not loaded in memory for edit operation");
            }

            var window = new EditApplicationWindow
            {
                ViewModel = new(null, this.networkService, networkAddress, application),
                Owner = parentWindow
            };

            result = window.ShowDialog();

            return result == true;
        }
        catch (Exception ex)
        {
            this.Log.Error(ex, $"Cannot show Edit Dialog for application at path {networkAddress}/{applicationAddressToEdit}");
            // result is still false when this catch runs, so a failed open reports that no edit
            // was made.
            return result == true;
        }
    }

    [SuppressMessage("Style", "IDE0010:Add missing cases", Justification = "Handling of different result reasons are taken care within the dialog options")]
    internal async Task<int?> ExecuteAdd(int networkAddress, int currentApplicationAddress, string applicationName)
    {
        try
        {
            if (!this.ValidateApplicationAdd(networkAddress, applicationName))
                return null;

            // First throws InvalidOperationException when no address is free. Only
            // CommandException is caught below, so that case would reach the caller.
            var applicationAddress = this.networkService.GetAvailableApplicationAddresses(networkAddress).First();

            var bridgeNetworkWithApplication = this.GetBridgeNetworksWithApplication(networkAddress, applicationAddress);
            // Any bridged network that already uses this address for an application with a
            // different name triggers the prompt. For example, a bridged application named
            // "Lights" at the chosen address, with applicationName "Blinds", asks before renaming.
            if (bridgeNetworkWithApplication.Any(x => !x.Item2.Name.Equals(applicationName)))
                {
                var dialogResult = await this.dialogService.ShowConfirmationDialogAsync(Language.Confirmation_UpdateApplicationCaption, string.Format(Language.Confirmation_UpdateApplicationForBridgeNetworkInLineAdd, applicationAddress), DialogButton.YesNo);
                // Declining changes nothing and returns the caller's current address rather than
                // null.
                if (dialogResult.Reason != DialogReason.Yes)
                    return currentApplicationAddress;

                foreach (var bridgenetworkapp in bridgeNetworkWithApplication)
                        {
                        // Each bridged application keeps its existing description. All bridged
                        // renames finish before the local create.
                        await this.networkService.EditApplicationAsync(bridgenetworkapp.Item1, applicationAddress, applicationName, bridgenetworkapp.Item2.Description);
                    }
            }

            // The new application is created with an empty description.
            await this.networkService.CreateApplicationAsync(networkAddress, applicationAddress, applicationName, string.Empty);

            return applicationAddress;
        }
        catch (CommandException ex)
        {
            this.Log.Error(ex, ex.Message);
            return null;
        }
    }

    internal bool ValidateApplicationAdd(int networkAddress, string applicationName)
    {
        // Resets validity first so an earlier failure does not carry over into this check.
        this.IsValid = true;
        this.ErrorDescription = string.Empty;
        // A temporary view model holds the name. Its name and address validations are then read,
        // and their errors are combined into one description.
        var viewModel = new NewApplicationViewModel(null, null, this.networkService, networkAddress, this.onlyLightingRangeApplicationSupported)
        {
            ApplicationName = applicationName
        };
        this.IsValid = viewModel.ApplicationNameValidation.IsValid && viewModel.ApplicationAddressValidation.IsValid;
        this.ErrorDescription = this.IsValid
            ? string.Empty
            : GetConcatenatedErrorDescription(viewModel.ApplicationNameValidation.Errors.Concat(viewModel.ApplicationAddressValidation.Errors));
        return this.IsValid;
    }

    private IEnumerable<(int, CBus.Models.Application)> GetBridgeNetworksWithApplication(int networkAddress, int address)
    {
        // Collects (bridged network, application) pairs for bridged networks that already have an
        // application at the given address; networks without one are skipped.
        var result = Enumerable.Empty<(int, CBus.Models.Application)>();
        var bridgedNetworks = this.networkService.GetBridgedNetworks(networkAddress);
        foreach (var bridgeNetwork in bridgedNetworks)
        {
            var network = this.networkService.LookupApplication(bridgeNetwork, address);
            if (network != null)
            {
                result = result.Append((bridgeNetwork, network));
            }
        }

        return result;
    }
}
