/*
 * Drives adding and editing groups under one application on a network, either through dialogs or
 * inline by name. Both add paths first require a real application at the given address and then a
 * free group address. ExecuteShowAddDialog leaves the choice of address to AddEditGroupWindow.
 * ExecuteAdd validates the name with ValidateGroupName and takes the first free address itself.
 * Validation state lives in the inherited IsValid and ErrorDescription.
 */
namespace IxneNor.CBus.Commission.Classes;

using CGate.CommandApi;
using PropertyEditor;
using PropertyEditor.Model.Devices;
using Services;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using ViewModels;
using Views;
using Splat;
using Language = Language.Networks;

internal class ObservableGroupPropertyEditorControlHandler : PropertyErrorHandler
{
    private readonly INetworkService networkService;
    private readonly IDialogService dialogService;

    internal ObservableGroupPropertyEditorControlHandler(INetworkService? nsvc = null, IDialogService? dsvc = null)
    {
        this.networkService = nsvc ?? Splat.Locator.Current.GetService<INetworkService>();
        this.dialogService = dsvc ?? Splat.Locator.Current.GetService<IDialogService>();
    }

    internal int? ExecuteShowAddDialog(Window parentWindow, int networkAddress, int applicationAddress)
    {
        var application = this.networkService.LookupApplication(networkAddress, applicationAddress);
        // Both the unused application address and an address with no loaded application stop here:
        // an error dialog is started without waiting for it, and null is returned.
        if (applicationAddress == CBusConstants.UNUSED_APPLICATION_ADDRESS || application == null)
        {
            _ = this.dialogService.ShowErrorDialogAsync(Language.Error_NoAvailableGroupAddressesCaption, Language.Error_NoApplicationAtGivenIndex);
            return null;
        }
        else if (this.networkService.GetAvailableGroupAddresses(networkAddress, applicationAddress).Any())
        {
            var window = new AddEditGroupWindow
            {
                ViewModel = new(null, null, networkAddress, applicationAddress, string.Empty),
                Owner = parentWindow
            };

            var result = window.ShowDialog();

            if (result is true)
            {
                // Returns the address selected in the dialog; cancelling gives null.
                var address = window.ViewModel!.Address;
                return Convert.ToInt32(address);
            }
        }
        else
        {
            _ = this.dialogService.ShowErrorDialogAsync(Language.Error_NoAvailableGroupAddressesCaption, Language.Error_NoAvailableGroupAddresses);
        }

        return null;
    }

    internal bool ExecuteShowEditDialog(Window parentWindow, int networkAddress, int applicationAddress, int groupAddressToEdit)
    {
        bool? result = false;

        try
        {
            var group = this.networkService.LookupGroup(networkAddress, applicationAddress, groupAddressToEdit);
            // The unused group address, or a group not loaded in memory, is raised as an
            // exception. The catch below logs it and the method returns false.
            if (groupAddressToEdit == CBusConstants.UNUSED_GROUP_ADDRESS || group is null)
            {
                throw new ArgumentException($"The provided group at path {networkAddress}/{applicationAddress}/{groupAddressToEdit} is not loaded in memory for edit operation");
            }

            // The edit window receives the existing group, and its view model starts from the
            // group's current name.
            var window = new AddEditGroupWindow(true, group)
            {
                ViewModel = new(null, null, networkAddress, applicationAddress, group.Name),
                Owner = parentWindow
            };

            result = window.ShowDialog();

            return result == true;
        }
        catch (Exception ex)
        {
            this.Log.Error(ex, $"Cannot show Edit Dialog for group at {networkAddress}/{applicationAddress}/{groupAddressToEdit}");
            // result is still false when this catch runs, so a failed open reports that no edit
            // was made.
            return result == true;
        }
    }

    [SuppressMessage("Style", "IDE0010:Add missing cases", Justification = "Handling of different result reasons are taken care within the dialog options")]
    internal async Task<int?> ExecuteAdd(int networkAddress, int applicationAddress, string groupName)
    {
        try
        {
            var applicationWhereGroupIsTobeAdded = this.networkService.LookupApplication(networkAddress, applicationAddress);
            if (applicationAddress == CBusConstants.UNUSED_APPLICATION_ADDRESS || applicationWhereGroupIsTobeAdded == null)
            {
                // Unlike the dialog path, the inline add reports this through ShowCustomDialog
                // with a single Ok button, and the returned task is not awaited.
                _ = this.dialogService.ShowCustomDialog(CBus.Language.Common.Error, Language.Error_NoAvailableGroupAddressesCaption, Language.Error_NoApplicationAtGivenIndex, buttons: new DialogButton[] { DialogButton.Ok }, defaultbutton: DialogButton.Ok, icon: DialogType.Error);
                return null;
            }

            // A name that fails validation returns null, with the reasons left in
            // ErrorDescription.
            if (!this.ValidateGroupName(networkAddress, applicationAddress, groupName))
                return null;

            if (this.networkService.GetAvailableGroupAddresses(networkAddress, applicationAddress).Any())
            {
                // Queries the free addresses again and takes the first one. The group is created
                // at that address, and the address is returned.
                var groupAddress = this.networkService.GetAvailableGroupAddresses(networkAddress, applicationAddress).First();

                await this.networkService.CreateGroupAsync(networkAddress, applicationAddress, groupAddress, groupName);

                return groupAddress;
            }
            else
            {
                _ = this.dialogService.ShowCustomDialog(CBus.Language.Common.Error, Language.Error_NoAvailableGroupAddressesCaption, Language.Error_NoAvailableGroupAddresses, buttons: new DialogButton[] { DialogButton.Ok }, defaultbutton: DialogButton.Ok, icon: DialogType.Error);
                return null;
            }
        }
        catch (CommandException ex)
        {
            // Only CommandException failures are logged and turned into null; any other exception
            // reaches the caller.
            this.Log.Error(ex, ex.Message);
            return null;
        }
    }

    internal bool ValidateGroupName(int networkAddress, int applicationAddress, string groupName)
    {
        // Clears the previous result before validating, so a stale error is not reported.
        this.ClearValidityStatus();
        // A temporary view model, given groupName as its Name, is used only to run its group-name
        // rules. Those rules alone decide validity.
        var viewModel = new AddEditGroupViewModel(null, null, networkAddress, applicationAddress, string.Empty)
        {
            Name = groupName
        };
        this.IsValid = viewModel.GroupNameValidation.IsValid;
        this.ErrorDescription = this.IsValid
            ? string.Empty
            : GetConcatenatedErrorDescription(viewModel.GroupNameValidation.Errors);

        return this.IsValid;
    }
}
