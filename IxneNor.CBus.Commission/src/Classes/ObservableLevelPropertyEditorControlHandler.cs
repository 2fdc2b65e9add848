namespace IxneNor.CBus.Commission.Classes
{

    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using CBus.CGate.CommandApi;
    using CBus.Commission.ViewModels;
    using CBus.Commission.Views;
    using CBus.Core;
    using CBus.Language;
    using CBus.Models;
    using CBus.Services;
    using Splat;
    /// <summary>
    /// Drives the add and edit level dialogs and level creation. The outcome of name validation is
    /// left in the inherited IsValid and ErrorDescription.
    /// </summary>
    internal class ObservableLevelPropertyEditorControlHandler : PropertyErrorHandler
    {
        /// <summary>
        /// Gets the Network Service implementation.
        /// </summary>
        private readonly INetworkService networkService;

        /// <summary>
        /// Gets the Dialog Service implementation.
        /// </summary>
        private readonly IDialogService dialogService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObservableLevelPropertyEditorControlHandler"/> class.
        /// </summary>
        /// <param name="nsvc">The network service.</param>
        /// <param name="dsvc">The dialog service.</param>
        internal ObservableLevelPropertyEditorControlHandler(INetworkService nsvc = null, IDialogService dsvc = null)
        {
            // Explicit arguments take precedence; otherwise the services come from the Splat
            // locator, which yields null for an unregistered service.
            this.networkService = nsvc ?? Locator.Current.GetService<INetworkService>();
            this.dialogService = dsvc ?? Locator.Current.GetService<IDialogService>();
        }

        /// <summary>
        /// Executes the action to open the Add Level dialog.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        /// <param name="networkAddress">The network address.</param>
        /// <param name="applicationAddress">The application address.</param>
        /// <param name="groupaddress">The group address.</param>
        /// <returns>Nullable integer.</returns>
        internal int? ExecuteShowAddDialog(Window parentWindow, int networkAddress, int applicationAddress, int groupaddress)
        {
            Group groupWhereLevelisToBeAdded = this.networkService.LookupGroup(networkAddress, applicationAddress, groupaddress);

            // Group address 255 is rejected before the lookup result is considered, so even an
            // existing group at 255 gets the group-not-available error.
            if(!IsValidGroup(groupaddress) || groupWhereLevelisToBeAdded==null)
            {
                this.dialogService.ShowErrorDialogAsync(Networks.Error_NoAvailableLevelAddressesCaption, Networks.GroupNotAvailable);
                return null;
            }

            // The add dialog opens only when the group has at least one free level address;
            // otherwise the no-addresses error is shown instead.
            if (this.networkService.GetAvailableLevelAddresses(networkAddress, applicationAddress, groupaddress).Any())
            {
                var editLevelWindow = new AddEditLevelWindow
                {
                    ViewModel = new AddEditLevelViewModel(null, null, networkAddress, applicationAddress, groupaddress, string.Empty),
                    Owner = parentWindow
                };

                bool? retVal = editLevelWindow.ShowDialog();

                // ShowDialog returns false or null on cancel or close; only an explicit true
                // counts as confirmation.
                if (retVal == true)
                {
                    // The address is read from the view model after the dialog closes, so it
                    // reflects what the dialog left there.
                    int level = editLevelWindow.ViewModel.Address;
                    return Convert.ToInt32(level);
                }

                return null;
            }

            this.dialogService.ShowErrorDialogAsync(Networks.Error_NoAvailableLevelAddressesCaption, Networks.Error_NoAvailableLevelAddresses);
            return null;
        }

        /// <summary>
        /// Executes the action to open the Edit Level dialog.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        /// <param name="networkAddress">The network address.</param>
        /// <param name="applicationAddress">The application address.</param>
        /// <param name="groupaddress">The group address.</param>
        /// <param name="levelAddressToEdit">The level address to edit.</param>
        /// <returns>True if the dialog is confirmed; otherwise false.</returns>
        internal bool ExecuteShowEditDialog(Window parentWindow, int networkAddress, int applicationAddress, int groupaddress, int levelAddressToEdit)
        {
            var group = this.networkService.LookupGroup(networkAddress, applicationAddress, groupaddress);
            // A missing group gives a null level here, so both a missing group and a missing level
            // take the error branch.
            var level = group?.ObservableLevelsCache.Items.FirstOrDefault(x => x.Address == levelAddressToEdit);
            if (level != null)
            {
                var editLevelWindow = new AddEditLevelWindow(iseidt: true, level: level)
                {
                    ViewModel = new AddEditLevelViewModel(null, null, networkAddress, applicationAddress, groupaddress, level.Name),
                    Owner = parentWindow
                };

                bool? retVal = editLevelWindow.ShowDialog();

                // The edit window receives the level itself, so any change is applied by the
                // dialog; this method reports only whether it was confirmed.
                return retVal == true;
            }
            else
            {
                this.dialogService.ShowErrorDialogAsync(Networks.Error_NoAvailableLevelAddressesCaption, Networks.Error_NoAvailableLevelAddresses);
                return false;
            }
        }

        /// <summary>
        /// Executes the action to add the level.
        /// </summary>
        /// <param name="networkAddress">The network address.</param>
        /// <param name="applicationAddress">The application address.</param>
        /// <param name="groupAddress">The group address.</param>
        /// <param name="levelName">The level name.</param>
        /// <returns>Nullable integer.</returns>
        internal async Task<int?> ExecuteAdd(int networkAddress, int applicationAddress, int groupAddress, string levelName)
        {
            try
            {
                Group groupWhereLevelisToBeAdded = this.networkService.LookupGroup(networkAddress, applicationAddress, groupAddress);
                // Same group check as the add dialog, repeated because this path can be reached
                // without the dialog.
                if (!IsValidGroup(groupAddress) || groupWhereLevelisToBeAdded ==null) 
                {
                    await this.dialogService.ShowErrorDialogAsync(Networks.Error_NoAvailableLevelAddressesCaption, Networks.GroupNotAvailable);
                    return null;
                }

                // An invalid name returns null without a dialog; the reason stays in
                // ErrorDescription.
                if(!this.ValidateLevelName(networkAddress, applicationAddress, groupAddress, levelName))
                {
                    return null;
                }

                if (this.networkService.GetAvailableLevelAddresses(networkAddress, applicationAddress, groupAddress).Count() > 0 )
                {
                    // The new level takes the first address the service offers, and that address
                    // is what the caller gets back.
                    var levelAddress = this.networkService.GetAvailableLevelAddresses(networkAddress, applicationAddress, groupAddress).First();
                    await this.networkService.CreateLevelAsync(networkAddress, applicationAddress, groupAddress, levelAddress, levelName);
                    return levelAddress;
                }

                await this.dialogService.ShowErrorDialogAsync(Networks.Error_NoAvailableLevelAddressesCaption, Networks.Error_NoAvailableLevelAddresses);
                return null;
            }
            catch (CommandException ex)
            {
                this.Log.Error(ex, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Validates the level name.
        /// </summary>
        /// <param name="networkAddress">The network address.</param>
        /// <param name="applicationAddress">The application address.</param>
        /// <param name="groupaddress">The group address.</param>
        /// <param name="levelName">The level name.</param>
        /// <returns>True if the level name is valid; otherwise false.</returns>
        internal bool ValidateLevelName(int networkAddress, int applicationAddress, int groupaddress, string levelName)
        {
            // Reset first so a result from an earlier call cannot survive this validation.
            this.ClearValidityStatus();
            // A throwaway view model is built only to run its level name rules against the given
            // name.
            var addEditLevelViewModel = new AddEditLevelViewModel(null, null, networkAddress, applicationAddress, groupaddress, string.Empty)
            { Name = levelName };
            this.IsValid = addEditLevelViewModel.LevelNameValidation.IsValid;
            // ErrorDescription is empty whenever the name is valid.
            this.ErrorDescription = this.IsValid ? string.Empty : GetConcatenatedErrorDescription(addEditLevelViewModel.LevelNameValidation.Errors);
            return this.IsValid;
        }

        internal bool IsValidGroup( int groupaddress)
        {
            if(groupaddress == CBusConstants.UNUSED_GROUP_ADDRESS)
            {
                return false;
            }
            return true;
        }
    }
}
