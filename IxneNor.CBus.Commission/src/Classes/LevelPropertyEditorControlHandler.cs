/*
 * Collects helpers for the commissioning screens. A handler adds, edits and validates levels
 * within one group through the network and dialog services, and a factory picks the UI texts for
 * an application by its address. A calculator converts load-profile values between conduction or
 * brightness figures and time-based settings using the mains frequency, and a last handler tests
 * numeric input and pads serial numbers. The level handler always uses the network address given
 * to its constructor, while application and group addresses are passed on each call. The
 * calculator's methods form three inverse pairs, and each catches division by zero and returns 0.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Commission.Views;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using Splat;

namespace IxneNor.CBus.Commission.Classes
{
    internal class LevelPropertyEditorControlHandler
    {
        private int NetworkAddress { get; }

        private readonly INetworkService networkService;
        private readonly IDialogService dialogService;

        /// <summary>
        /// Any service not passed in is resolved from Splat's Locator, so callers can inject their
        /// own or rely on the registered ones.
        /// </summary>
        internal LevelPropertyEditorControlHandler(int networkAddress, INetworkService nsvc = null, IDialogService dsvc = null)
        {
            this.networkService = nsvc ?? Locator.Current.GetService<INetworkService>();
            this.dialogService = dsvc ?? Locator.Current.GetService<IDialogService>();

            this.NetworkAddress = networkAddress;
        }

        //IA-225v1.1+2.7
        internal int? ExecuteShowAddDialog(Window parentWindow, int applicationAddress, int groupaddress)
        {
            // The add dialog opens only when the service reports at least one free level address
            // in this group; otherwise an error dialog is shown and null is returned.
            if (this.networkService.GetAvailableLevelAddresses(this.NetworkAddress, applicationAddress, groupaddress).Any())
            {
                var owner = parentWindow;
                // The view model starts with an empty name, and its first two arguments are passed
                // as null.
                var dialog = new AddEditLevelWindow() { ViewModel = new AddEditLevelViewModel(null, null, this.NetworkAddress, applicationAddress, groupaddress, string.Empty), Owner = owner };
                var result = dialog.ShowDialog();

                // ShowDialog returns a nullable bool, so cancel (false) and null both lead to a
                // null result.
                if (result == true)
                {
                    var key = dialog.ViewModel.Address;

                    // The address the user chose in the dialog is returned as an int.
                    return Convert.ToInt32(key);
                }

                return null;
            }

            this.dialogService.ShowErrorDialogAsync(Networks.Error_NoAvailableGroupAddressesCaption, Networks.Error_NoAvailableGroupAddresses);

            return null;
        }

        //IA-225v1.1+2.7
        internal bool ExecuteShowEditDialog(Window parentWindow, int applicationAddress, int groupaddress, int levelAddressToEdit)
        {
            var group = this.networkService.LookupGroup(this.NetworkAddress, applicationAddress, groupaddress);
            // Finds the level with the requested address among the group's cached levels.
            var levelToEdit = group?.ObservableLevelsCache.Items.FirstOrDefault(x => x.Address == levelAddressToEdit);
            var owner = parentWindow;
            // The edit window receives the existing level and a view model seeded with that
            // level's name and address.
            var dialog = new AddEditLevelWindow(true, levelToEdit) { ViewModel = new AddEditLevelViewModel(null, null, this.NetworkAddress, applicationAddress, groupaddress, levelToEdit.Name) { Address = levelToEdit.Address }, Owner = owner };
            var result = dialog.ShowDialog();

            // Returns true only when the dialog closes with OK; cancel or null gives false.
            if (result == true)
            {
                return true;
            }

            return false;
        }

        //IA-225v1.1+2.7
        internal async Task<int?> ExecuteAdd(int applicationAddress, int groupAddress, string levelName)
        {
            // Name validation runs first, so an invalid name shows its error and nothing is
            // created.
            if (!this.ValidateLevelName(applicationAddress, groupAddress, levelName))
                return null;

            if (this.networkService.GetAvailableLevelAddresses(this.NetworkAddress, applicationAddress, groupAddress).Count() > 0)
            {
                // Uses the first address the service returns; for example, if it returns 3, 4 and
                // 7, the level is created at 3 and 3 is returned. The list is queried again here,
                // so the address comes from this second call.
                var levelAddress = this.networkService.GetAvailableLevelAddresses(this.NetworkAddress, applicationAddress, groupAddress).First();

                // The address is returned only after the creation task completes.
                await this.networkService.CreateLevelAsync(this.NetworkAddress, applicationAddress, groupAddress, levelAddress, levelName);

                return levelAddress;
            }

            await this.dialogService.ShowErrorDialogAsync(Networks.Error_NoAvailableGroupAddressesCaption, Networks.Error_NoAvailableGroupAddresses);

            return null;
        }

        internal bool ValidateLevelName(int applicationAddress, int groupaddress, string levelName)
        {
            // Builds a throwaway view model only to run its name validation rules on levelName;
            // the model is not kept.
            var vm = new AddEditLevelViewModel(null, null, this.NetworkAddress, applicationAddress, groupaddress, string.Empty) { Name = levelName };

            if (!vm.LevelNameValidation.IsValid)
            {
                // Only the first validation error is shown.
                this.dialogService.ShowErrorDialogAsync(Networks.Group_ValidationFailedCaption, vm.LevelNameValidation.Errors.FirstOrDefault());
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Chooses the set of texts that label groups and levels in the editor screens, based on an
    /// application address.
    /// </summary>
    public static class LightingTypeApplicationLocalizationFactory
    {
        /// <summary>
        /// Return the localization models <see cref="LightingTypeApplicationLocalizationModel"/> bases on the type of <paramref name="applicationAddress"/>
        /// </summary>
        /// <param name="applicationAddress"></param>
        /// <returns></returns>
        public static LightingTypeApplicationLocalizationModel GetApplicationTexts(int applicationAddress)
        {
            // Any address not listed falls back to the generic lighting texts, the same result as
            // 56.
            return applicationAddress switch
            {
                //Lighting Application Address
                56 => GetGenericApplicationLocalizationTexts(),
                //Trigger Application Address
                202 => GetTriggerApplicationLocalizationTexts(),
                //Enable Application Address
                203 => GetEnableApplicationLocalizationTexts(),
                //Emergency Lighting Application Address
                238 => GetEmergencyApplicationLocalizationTexts(),
                _ => GetGenericApplicationLocalizationTexts(),
            };
        }

        private static LightingTypeApplicationLocalizationModel GetGenericApplicationLocalizationTexts()
        {
            return new LightingTypeApplicationLocalizationModel
            {
                addmultiplegroupsname = Networks.Application_GroupName,
                addmultiplegroupscommandtext = Networks.Multiple_AddGroups,
                addmultiplelevelsname = Networks.Application_LevelName,
                addmultiplelevelscommandtext = Networks.Multiple_AddLevels,
                currentlevelcolumnheadertext = Networks.Group_CurrentLevel,
                defaultgroupname = Networks.Group_DefaultLightingGroupName,
                defaultlevelname = Networks.Level_DefaultLightingLevelName,
                deletegroupcaption = Networks.Confirmation_DeleteGroupsCaption,
                deletegroupmessage = Networks.Confirmation_DeleteGroupsMessage,
                deletelevelcaption = Networks.Confirmation_DeleteLevelsCaption,
                deletelevelmessage = Networks.Confirmation_DeleteLevelsMessage,
                errorloadinggroupstext = Networks.Error_Groups_Load,
                groupsnoneselected = Networks.Levels_NoGroupSelected,
                groupsmultipleselected = Networks.Levels_MultipleGroupsSelected,
                groupsselectedformat = Networks.Levels_Title,
                groupstitleformat = Networks.Groups_Title,
                leveladdresscolumnheadertext = Networks.Application_LevelName,
                levelsetlevelcolumnheadertext = Networks.Level_SetLevel,
                groupnamelabeltext = Networks.Group_GroupName,
                groupaddresslabeltext = Networks.Group_GroupAddress,
                levelnamelabeltext = Networks.Level_LevelName,
                leveladdresslabeltext = Networks.Level_LevelAddress,
                addgroup = Networks.Group_AddGroup,
                editgroup = Networks.Group_EditGroup,
                addlevel = Networks.Level_AddLevel,
                editlevel = Networks.Level_EditLevel
            };
        }

        /// <summary>
        /// Fills the same fields as the generic set, with group wording for trigger groups and
        /// level wording for action selectors.
        /// </summary>
        private static LightingTypeApplicationLocalizationModel GetTriggerApplicationLocalizationTexts()
        {
            return new LightingTypeApplicationLocalizationModel
            {
                addmultiplegroupsname = Networks.Application_TriggerGroupName,
                addmultiplegroupscommandtext = Networks.Multiple_AddTriggerGroups,
                addmultiplelevelsname = Networks.Application_ActionSelectorName,
                addmultiplelevelscommandtext = Networks.Multiple_AddActionSelectors,
                currentlevelcolumnheadertext = Networks.Group_CurrentSelector,
                defaultgroupname = Networks.Group_DefaultTriggerGroupName,
                defaultlevelname = Networks.Level_DefaultTriggerLevelName,
                deletegroupcaption = Networks.Confirmation_DeleteGroupsCaption,
                deletegroupmessage = Networks.Confirmation_DeleteTriggersMessage,
                deletelevelcaption = Networks.Confirmation_DeleteActionSelectorsCaption,
                deletelevelmessage = Networks.Confirmation_DeleteActionSelectorsMessage,
                errorloadinggroupstext = Networks.Error_Trigger_Load,
                groupsnoneselected = Networks.ActionSelector_NoTriggerGroupSelected,
                groupsmultipleselected = Networks.ActionSelector_MultipleTriggerGroupsSelected,
                groupsselectedformat = Networks.ActionSelector_Title,
                groupstitleformat = Networks.Trigger_GroupsTitle,
                leveladdresscolumnheadertext = Networks.Level_ActionSelector,
                levelsetlevelcolumnheadertext = Networks.Level_Trigger,
                groupnamelabeltext = Networks.Group_TriggerGroupName,
                groupaddresslabeltext = Networks.Group_TriggerGroupAddress,
                levelnamelabeltext = Networks.Level_ActionSelectorName,
                leveladdresslabeltext = Networks.Level_ActionSelectorAddress,
                addgroup = Networks.Group_AddTriggerGroup,
                editgroup = Networks.Group_EditTriggerGroup,
                addlevel = Networks.Level_AddActionSelector,
                editlevel = Networks.Level_EditActionSelector
            };
        }

        /// <summary>
        /// Fills the same fields as the generic set, with wording for enable groups and their
        /// values.
        /// </summary>
        private static LightingTypeApplicationLocalizationModel GetEnableApplicationLocalizationTexts()
        {
            return new LightingTypeApplicationLocalizationModel
            {
                addmultiplegroupsname = Networks.Application_EnableGroupName,
                addmultiplegroupscommandtext = Networks.Multiple_AddEnableGroups,
                addmultiplelevelsname = Networks.Application_ValueName,
                addmultiplelevelscommandtext = Networks.Multiple_AddValues,
                currentlevelcolumnheadertext = Networks.Group_CurrentValue,
                defaultgroupname = Networks.Group_DefaultEnableGroupName,
                defaultlevelname = Networks.Level_DefaultEnableLevelName,
                deletegroupcaption = Networks.Confirmation_DeleteGroupsCaption,
                deletegroupmessage = Networks.Confirmation_DeleteEnableGroupsMessage,
                deletelevelcaption = Networks.Confirmation_DeleteValuesCaption,
                deletelevelmessage = Networks.Confirmation_DeleteValuesMessage,
                errorloadinggroupstext = Networks.Error_Enable_Load,
                groupsnoneselected = Networks.Values_NoGroupSelected,
                groupsmultipleselected = Networks.Values_MultipleGroupsSelected,
                groupsselectedformat = Networks.Values_Title,
                groupstitleformat = Networks.EnableGroups_Title,
                leveladdresscolumnheadertext = Networks.Level_Value,
                levelsetlevelcolumnheadertext = Networks.Level_SetValue,
                groupnamelabeltext = Networks.Group_EnableGroupName,
                groupaddresslabeltext = Networks.Group_EnableGroupAddress,
                levelnamelabeltext = Networks.Level_ValueName,
                leveladdresslabeltext = Networks.Level_ValueAddress,
                addgroup = Networks.Group_AddEnableGroup,
                editgroup = Networks.Group_EditEnableGroup,
                addlevel = Networks.Level_AddValue,
                editlevel = Networks.Level_EditValue
            };
        }

        private static LightingTypeApplicationLocalizationModel GetEmergencyApplicationLocalizationTexts()
        {
            // Every level-related text is empty, so screens for this application show no level
            // wording; the group name label joins two resources with a space.
            return new LightingTypeApplicationLocalizationModel
            {
                addmultiplegroupsname = Networks.Application_TestGroupName,
                addmultiplegroupscommandtext = Networks.Multiple_AddTestGroups,
                addmultiplelevelsname = string.Empty,
                addmultiplelevelscommandtext = string.Empty,
                currentlevelcolumnheadertext = string.Empty,
                defaultgroupname = Networks.Group_DefaultTestGroupName,
                defaultlevelname = string.Empty,
                deletegroupcaption = Networks.Confirmation_DeleteTestGroupsCaption,
                deletegroupmessage = Networks.Confirmation_DeleteTestGroupsMessage,
                deletelevelcaption = string.Empty,
                deletelevelmessage = string.Empty,
                errorloadinggroupstext = Networks.Error_Groups_Load,
                groupsnoneselected = string.Empty,
                groupsmultipleselected = string.Empty,
                groupsselectedformat = string.Empty,
                groupstitleformat = Networks.TestGroup_Title,
                leveladdresscolumnheadertext = string.Empty,
                levelsetlevelcolumnheadertext = string.Empty,
                groupnamelabeltext = Networks.Application_TestGroupName + " " + Networks.TestGroup_Name,
                groupaddresslabeltext = Networks.TestGroup_TestGroupAddress,
                levelnamelabeltext = string.Empty,
                leveladdresslabeltext = string.Empty,
                addgroup = Networks.TestGroup_AddTestGroup,
                editgroup = Networks.TestGroup_EditTestGroup,
                addlevel = string.Empty,
                editlevel = string.Empty
            };
        }
    }

    /// <summary>
    /// Converts between a device's stored fade parameters and the time-based settings shown to the
    /// user, using twice the mains frequency as the rate in every formula.
    /// </summary>
    internal class LoadProfileDataCalculator
    {
        /// <summary>
        /// Calculates the <see cref="SoftTurn" /> values using the respective <see cref="PpAttribute" /> values.
        /// </summary>
        /// <param name="minConduction"></param>
        /// <param name="maxConduction"></param>
        /// <param name="fadeStepSizePpAttribute"></param>
        /// <param name="mainsFrequency"></param>
        /// <returns></returns>
        internal decimal CalculateSoftTurnFromRespectivePpAttribute(decimal minConduction, decimal maxConduction, decimal fadeStepSizePpAttribute, decimal mainsFrequency)
        {
            try
            {
                // Soft turn is (max - min) / (fade step * frequency * 2); for example, 100 - 20 =
                // 80 divided by 0.5 * 50 * 2 = 50 gives 1.6, returned as 1.60.
                var maxMinDifference = maxConduction - minConduction;
                var fadeStepSizeHertzProduct = fadeStepSizePpAttribute * mainsFrequency * 2;

                var softTurn = maxMinDifference / fadeStepSizeHertzProduct;

                //To negate the 0 value
                if ((softTurn % 1) == 0)
                {
                    // decimal % 1 is zero for any whole number, so whole results are raised by
                    // 0.01: min equal to max gives 0.01 instead of 0, and a quotient of 2 gives
                    // 2.01. A zero fade step or frequency throws DivideByZeroException, which the
                    // catch turns into 0.
                    return softTurn + 0.01M;
                }

                // decimal.Round uses banker's rounding by default, so 1.125 becomes 1.12.
                return decimal.Round(softTurn, 2);
            }
            catch (DivideByZeroException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Calculates the <see cref="KickStart" /> values using the respective <see cref="PpAttribute" /> values.
        /// </summary>
        /// <param name="minConduction"></param>
        /// <param name="startUpConduction"></param>
        /// <param name="startUpFadeStepSizePpAttribute"></param>
        /// <param name="mainsFrequency"></param>
        /// <returns></returns>
        internal decimal CalculateKickStartFromRespectivePpAttribute(decimal minConduction, decimal startUpConduction, decimal startUpFadeStepSizePpAttribute, decimal mainsFrequency)
        {
            try
            {
                // Uses the same formula as soft turn, with the start-up conduction in place of the
                // maximum.
                var dMaxMinDifference = startUpConduction - minConduction;
                var dStartUpFadeStepSizePpAttributeHertzProduct = startUpFadeStepSizePpAttribute * mainsFrequency * 2M;

                var kickStart = dMaxMinDifference / dStartUpFadeStepSizePpAttributeHertzProduct;

                //To negate the 0 value
                if ((kickStart % 1) == 0)
                {
                    // Whole results get the same 0.01 bump as soft turn; for example, 60 - 20 = 40
                    // divided by 0.4 * 50 * 2 = 40 gives 1, returned as 1.01.
                    return kickStart + 0.01M;
                }

                return decimal.Round(kickStart, 2);
            }
            catch (DivideByZeroException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Calculated the <see cref="KickStart_Duration" /> values using the respective <see cref="PpAttribute" /> values
        /// </summary>
        /// <param name="startupDurationCycle"></param>
        /// <param name="mainFrequency"></param>
        /// <returns></returns>
        internal decimal CalculateKickStartDuration(decimal startupDurationCycle, decimal mainFrequency)
        {
            try
            {
                // Divides the cycle count by twice the frequency; for example, 25 / 100 = 0.25,
                // which rounds to even as 0.2 below.
                var kickStartDuration = startupDurationCycle / (mainFrequency * 2);

                //To negate the 0 value
                if ((kickStartDuration % 1) == 0)
                {
                    // Whole results get 0.1 added instead of 0.01, to match the one decimal place
                    // used here; for example, 100 / 100 = 1 becomes 1.1.
                    return kickStartDuration + 0.1M;
                }

                return decimal.Round(kickStartDuration, 1);
            }
            catch (DivideByZeroException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Calculates <see cref="FadeStepSizePpAttribute"/> using the respective values of
        /// <see cref="MinBrightness"/>, <see cref="MaxBrightness"/>, <see cref="SoftTurn"/> and <see cref="MainsFrequency"/>
        /// </summary>
        /// <param name="minBrightness"></param>
        /// <param name="maxBrightness"></param>
        /// <param name="softTurn"></param>
        /// <param name="mainsFrequency"></param>
        /// <returns></returns>
        internal decimal CalculateFadeStepSizePpAttribute(int minBrightness, int maxBrightness, decimal softTurn, int mainsFrequency)
        {
            try
            {
                // Inverse of the soft turn calculation, with the integer difference divided as a
                // decimal: (100 - 20) / (1.6 * 50 * 2) = 0.5. A soft turn of 0 ends in the catch
                // and returns 0. Nothing is rounded, so results can carry many digits.
                return (maxBrightness - minBrightness) / (softTurn * mainsFrequency * 2);
            }
            catch (DivideByZeroException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Calculates <see cref="StartUpFadeStepSizePpAttribute"/> using the respective values of
        /// <see cref="MinBrightness"/>, <see cref="KickStartBrightness"/>, <see cref="KickStart"/> and <see cref="MainsFrequency"/>
        /// </summary>
        /// <param name="minBrightness"></param>
        /// <param name="kickStartBrightness"></param>
        /// <param name="kickStart"></param>
        /// <param name="mainsFrequency"></param>
        /// <returns></returns>
        internal decimal CalculateStartUpFadeStepSizePpAttribute(int minBrightness, int kickStartBrightness, decimal kickStart, int mainsFrequency)
        {
            try
            {
                // Inverse of the kick start calculation: (60 - 20) / (1 * 50 * 2) = 0.4.
                return (kickStartBrightness - minBrightness) / (kickStart * mainsFrequency * 2);
            }
            catch (DivideByZeroException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Calculates <see cref="StartUpDuration"/> using the respective values of
        /// <see cref="KickStartDuration"/> and <see cref="MainsFrequency"/>
        /// </summary>
        /// <param name="kickStartDuration"></param>
        /// <param name="mainFrequency"></param>
        /// <returns></returns>
        internal decimal CalculateStartUpDuration(decimal kickStartDuration, int mainFrequency)
        {
            try
            {
                // Inverse of the kick start duration, multiplying instead of dividing: 1.1 * (50 *
                // 2) = 110.
                return kickStartDuration * (mainFrequency * 2);
            }
            catch (DivideByZeroException)
            {
                return 0;
            }
        }
    }

    internal class NumericFieldPropertyEditorControlHandler : PropertyErrorHandler
    {
        internal bool IsNotNumeric(string inputvalue)
        {
            // Null or empty input counts as not numeric.
            if (string.IsNullOrEmpty(inputvalue))
                return true;

            // The pattern matches any run of non-digit characters, so input counts as numeric only
            // if it contains nothing but the digits 0-9: "123" passes, while "-5", "1.5" and " 12"
            // do not.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");

            return regex.IsMatch(inputvalue);
        }

        internal string SerialNumberPadLeft(string inputserialNumber)
        {
            if (string.IsNullOrEmpty(inputserialNumber)) return string.Empty;

            const int maximumAttributeLength = 12;

            // Pads with leading zeros to 12 characters, so "1234" becomes "000000001234"; input
            // already 12 or more characters long comes back unchanged.
            return inputserialNumber.PadLeft(maximumAttributeLength, char.Parse("0"));
        }
    }
}
