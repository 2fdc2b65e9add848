/*
 * View model for a dialog that edits a custom load profile and a custom dimming curve together,
 * through two child view models that it exposes as properties. The constructor combines the load
 * profile child's validator IsValid flags into observables that enable the save commands, and
 * builds a separate condition for the reset command. Reading from a file deserializes JSON with a
 * custom converter and copies the values into both children. Saving to a file does the reverse and
 * then asks the dialog service for a path. Saving to the device only sets DialogResult, and
 * CanCloseWindow asks for confirmation when either child reports a modification.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using ReactiveUI;
using Splat;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.Services;
using DialogResult = IxneNor.CBus.Services.DialogResult;
using PropertyEditorLang = IxneNor.CBus.Language.PropertyEditor;
using Common = IxneNor.CBus.Language.Common;


namespace IxneNor.CBus.Commission.ViewModels
{
    public class CustomLoadProfileAndDimmingCurveViewModel : ValidatableViewModel
    {
        #region Private members

        /// <summary>
        /// Taken from the constructor argument when one is given, otherwise resolved through the
        /// Splat locator; it shows every file dialog, error dialog and confirmation in this class.
        /// </summary>
        private IDialogService dialogService;
        /// <summary>
        /// Emits true only while brand, model, quantity and notes validators on the load profile
        /// child are all valid.
        /// </summary>
        private IObservable<bool> areLoadTypeInfoValid;
        /// <summary>
        /// Emits true only while all eight brightness, soft turn and kick start validators on the
        /// load profile child are valid.
        /// </summary>
        private IObservable<bool> areProfilePropertiesValid;
        private CustomLoadProfileViewModel loadProfileViewModel;
        private CustomDimmingCurveViewModel dimmingCurveViewModel;
        /// <summary>
        /// Backing field for DialogResult; it stays null until SaveDetailsToDevice sets it to true.
        /// </summary>
        private bool? dialogResult;

        /// <summary>
        /// Dialog filter of description|pattern pairs; ExecuteSaveToFile treats FilterIndex 1 as
        /// the first pair (json) and any other index as txt.
        /// </summary>
        private const string supportedFileTypes = "json files (*.json)|*.json|txt files (*.txt)|*txt";
        /// <summary>
        /// Prefix of the default file name used when the load profile section is disabled.
        /// </summary>
        private const string CustomCurve = "CustomCurve";
        #endregion

        #region ctor

        /// <summary>
        /// The device-loaded flag and property name are fixed here; the children are assigned later
        /// through their properties, which the WhenAnyValue chains below follow.
        /// </summary>
        public CustomLoadProfileAndDimmingCurveViewModel(bool isnetworkDeviceLoaded, string nameOfPropertyBeingEditing, IDialogService dgsvc = null)
        {
            IsNetworkDeviceLoaded = isnetworkDeviceLoaded;
            PropertyName = nameOfPropertyBeingEditing;
            // Falls back to the service registered with Splat when no dialog service is injected.
            dialogService = dgsvc ?? Locator.Current.GetService<IDialogService>();

            // load type section is valid if all fields are valid.
            areLoadTypeInfoValid = this
                .WhenAnyValue(
                    x => x.LoadProfileViewModel.LampBrandValidator.IsValid,
                    x => x.LoadProfileViewModel.LampModelValidator.IsValid,
                    x => x.LoadProfileViewModel.LampQuantityValidator.IsValid,
                    x => x.LoadProfileViewModel.CustomNotesValidator.IsValid,
                    (a, b, c, d) => a & b & c & d);

            // profile section is valid if all fields are valid.
            areProfilePropertiesValid = this
                .WhenAnyValue(
                    x => x.LoadProfileViewModel.MinBrightnessValidator.IsValid,
                    x => x.LoadProfileViewModel.MaxBrightnessValidator.IsValid,
                    x => x.LoadProfileViewModel.SoftTurnOnValidator.IsValid,
                    x => x.LoadProfileViewModel.SoftTurnOffValidator.IsValid,
                    x => x.LoadProfileViewModel.KickStartDurationValidator.IsValid,
                    x => x.LoadProfileViewModel.KickStartBrightnessValidator.IsValid,
                    x => x.LoadProfileViewModel.KickStartTurnOnValidator.IsValid,
                    x => x.LoadProfileViewModel.KickStartRecoveryValidator.IsValid,
                    (a, b, c, d, e, f, g, h) => a & b & c & d & e & f & g & h);


            // OK is enabled if the device is loaded or the load type fields are valid,
            // and the profile fields are valid.
            var isAllDataValid = areLoadTypeInfoValid.Or(Observable.Return(IsNetworkDeviceLoaded)).And(areProfilePropertiesValid);

            // all profile section is valid if all load type and profile fields are valid.
            var allLoadProfileValid = areLoadTypeInfoValid.And(areProfilePropertiesValid);

            // enabled or disable the reset button
            var isResetCmdEnabled = this.WhenAnyValue(
                x => x.LoadProfileViewModel.SelectedLoadType,
                x => x.LoadProfileViewModel.IsEnabled,
                x => x.DimmingCurveViewModel.IsEnabled,
                (a, b, c) => a != null & b | c);

            // ctor setup commands
            ResetAll = ReactiveCommand.Create(ExecuteResetAll, isResetCmdEnabled);
            // ResetAll, created just above, parses its condition as (load type selected & load
            // profile enabled) | dimming curve enabled, because & binds tighter than |.
            // ReadFromFile gets no condition, so it can always execute.
            ReadFromFile = ReactiveCommand.Create(ExecuteReadFromFile);
            // Saving to a file needs both the load type and profile sections valid, whether or not
            // a network device is loaded.
            SaveToFile = ReactiveCommand.Create(ExecuteSaveToFile, allLoadProfileValid);
            // With a network device loaded, the constant true lets the load type section be
            // skipped. For example: device loaded, load type invalid, profile valid gives (false
            // or true) and true, so SaveToDevice is enabled.
            SaveToDevice = ReactiveCommand.Create(SaveDetailsToDevice, isAllDataValid);

        }

        #endregion

        #region properties

        /// <summary>
        /// Setting this raises PropertyChanged only when the value actually differs.
        /// </summary>
        public bool? DialogResult
        {
            get => dialogResult;
            set => this.RaiseAndSetIfChanged(ref dialogResult, value);
        }
        public string PropertyName { get; }
        /// <summary>
        /// Holds the result of the last completed read: true when a file parsed with both sections
        /// present. It keeps its previous value when the dialog is cancelled or the file is
        /// missing.
        /// </summary>
        public bool IsDataReadFromFile { get; private set; }
        /// <summary>
        /// Set once in the constructor and captured as a one-value observable in the SaveToDevice
        /// condition.
        /// </summary>
        public bool IsNetworkDeviceLoaded { get; }

        /// <summary>
        /// Reset command
        /// </summary>
        public ReactiveCommand<Unit, Unit> ResetAll { get; private set; }

        /// <summary>
        /// Read details from file and map it to profile and dimming curve 
        /// </summary>
        public ReactiveCommand<Unit, Unit> ReadFromFile { get; private set; }
        public ReactiveCommand<Unit, Unit> SaveToFile { get; private set; }
        public ReactiveCommand<Unit, Unit> SaveToDevice { get; private set; }

        /// <summary>
        /// Property to reflect whether close is allowed or not.
        /// </summary>
        public bool CanCloseWindow
        {
            // Every read of this property may show a confirmation dialog, because canCloseWindow
            // runs each time.
            get => canCloseWindow();
        }

        /// <summary>
        /// Custom Load Profile data.
        /// </summary>
        public CustomLoadProfileViewModel LoadProfileViewModel
        {
            get => loadProfileViewModel;
            // Raising the change lets the WhenAnyValue chains in the constructor resubscribe to
            // the new child's validators.
            set => this.RaiseAndSetIfChanged(ref loadProfileViewModel, value);
        }

        /// <summary>
        /// Custom Dimming Curve data.
        /// </summary>
        public CustomDimmingCurveViewModel DimmingCurveViewModel
        {
            get => dimmingCurveViewModel;
            set => this.RaiseAndSetIfChanged(ref dimmingCurveViewModel, value);
        }

        #endregion

        #region Command implementation

        /// <summary>
        /// Resets all the load profile and dimming curve data.
        /// </summary>
        private void ExecuteResetAll()
        {
            Log.Trace("Entered ExecuteResetAll");

            // Execute returns an observable, and subscribing is what runs the child's reset
            // command; the null-conditional operator skips a child that isn't set.
            LoadProfileViewModel?.ResetLampProfile.Execute().Subscribe();
            DimmingCurveViewModel?.ResetDimmingCurve.Execute().Subscribe();

            if (DimmingCurveViewModel != null)
            {
                // if device is not loaded the max range will be 0-255
                // if device is loaded the max range will be  0-device max range
                // we are making this bool false, so that user can edit the graph with
                // these new brightness range.
                DimmingCurveViewModel.CanReCalculateGraphWithNewBrightnessRange = false;
            }

            Log.Trace("Exited ExecuteResetAll");
        }

        /// <summary>
        /// Reads the content from file and maps it to the profile and curve.
        /// </summary>
        private void ExecuteReadFromFile()
        {
            Log.Trace("Entered ExecuteReadFromFile");

            try
            {
                // Creating the directory first means the open dialog always starts in an existing
                // folder.
                string directoryPath = GetOrCreateStorageDirectoryForLoadProfile();
                FileDialogOptions fileDialogOptions = new FileDialogOptions { Filter = supportedFileTypes, AddExtension = true, InitialDirectory = directoryPath };

                var actionConfirmed = dialogService.ShowOpenFileDialog(fileDialogOptions);

                if (actionConfirmed)
                {
                    if (!File.Exists(fileDialogOptions.FileName))
                    {
                        // Splits on backslashes and keeps the last segment, so "C:\data\lamp.json"
                        // reports only "lamp.json" in the error message.
                        var fileNameSplitResults = fileDialogOptions.FileName.Split("\\");
                        var fileName = fileNameSplitResults[^1];
                        var errorMessage = string.Format(PropertyEditorLang.InvalidFileName, fileName);
                        // The error dialog task is discarded, so the method returns without
                        // waiting for the user to close it.
                        _ = dialogService.ShowErrorDialogAsync(PropertyEditorLang.OperationFailed, errorMessage);
                        return;
                    }
                    else
                    {
                        // A file that fails to parse returns false here; its error dialog has
                        // already been raised inside DeserializeDataFromSelectedFile.
                        IsDataReadFromFile = UpdateViewModelWithValueFromFile(fileDialogOptions.FileName);
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception, including an IO failure opening the file, ends up here with
                // the generic wrong-format message.
                _ = dialogService.ShowErrorDialogAsync(PropertyEditorLang.OperationFailed, PropertyEditorLang.FileNotInProperFormat);
                Log.Error(e);
            }

            Log.Trace("Exited ExecuteReadFromFile");
        }

        /// <summary>
        /// Updates the view model with the values in the file.
        /// </summary>
        /// <param name="filePath">File from which the data need's to be read</param> 
        private bool UpdateViewModelWithValueFromFile(string filePath)
        {
            // Null when the JSON could not be read; the deserializer has already shown the error
            // in that case.
            var loadProfileDimmingCurveDetails = DeserializeDataFromSelectedFile(filePath);

            // Both sections must be present. Otherwise nothing in either child is changed and
            // false is returned.
            if (loadProfileDimmingCurveDetails?.LoadProfileDetails != null && loadProfileDimmingCurveDetails.DimmingCurveDetails != null)
            {
                // The stored profile index is applied only when the property being edited is not
                // the load profile itself.
                if (PropertyName != PropertyEditorLang.LoadProfile)
                {
                    loadProfileViewModel.LampProfileSelection = loadProfileDimmingCurveDetails.LoadProfileDetails.LoadProfileIndex;
                }

                loadProfileViewModel.LoadBrand = loadProfileDimmingCurveDetails.LoadProfileDetails.LoadBrand;
                loadProfileViewModel.LoadModel = loadProfileDimmingCurveDetails.LoadProfileDetails.LoadModel;
                loadProfileViewModel.LoadQuantity = loadProfileDimmingCurveDetails.LoadProfileDetails.LoadQuantity;
                loadProfileViewModel.CustomNotes = loadProfileDimmingCurveDetails.LoadProfileDetails.CustomNotes;

                if (loadProfileViewModel.LoadTypes != null)
                {
                    // Load types are matched by exact, case-sensitive name; a name not in the list
                    // leaves SelectedLoadType null.
                    loadProfileViewModel.SelectedLoadType = loadProfileViewModel.LoadTypes.FirstOrDefault(x => x.Name.Equals(loadProfileDimmingCurveDetails.LoadProfileDetails.LoadTypeName));
                }

                loadProfileViewModel.SelectedDimmingMode = loadProfileDimmingCurveDetails.LoadProfileDetails.DimmingModeName;
                // This is important, as this will call the function to update the kick start duration and notes that is based on mains freq, so lets call it before assigning the kickstart values
                loadProfileViewModel.FiftyHzFrequency = loadProfileDimmingCurveDetails.LoadProfileDetails.MainsFrequency == 50;

                loadProfileViewModel.MinBrightness = loadProfileDimmingCurveDetails.LoadProfileDetails.MinConduction;
                loadProfileViewModel.MaxBrightness = loadProfileDimmingCurveDetails.LoadProfileDetails.MaxConduction;
                loadProfileViewModel.SoftTurnOn = loadProfileDimmingCurveDetails.LoadProfileDetails.FadeWhenOnStepSize;
                loadProfileViewModel.SoftTurnOff = loadProfileDimmingCurveDetails.LoadProfileDetails.FadeToOffStepSize;
                // A stored duration of 0 turns kick start off; any non-zero duration turns it on
                // before the duration itself is assigned.
                loadProfileViewModel.KickStartDurationEnabled = loadProfileDimmingCurveDetails.LoadProfileDetails.StartupDuration != 0;
                loadProfileViewModel.KickstartDuration = loadProfileDimmingCurveDetails.LoadProfileDetails.StartupDuration;
                loadProfileViewModel.KickstartBrightness = loadProfileDimmingCurveDetails.LoadProfileDetails.StartupConduction;
                loadProfileViewModel.KickstartTurnOn = loadProfileDimmingCurveDetails.LoadProfileDetails.StartupFadeStepSize;
                loadProfileViewModel.KickstartRecovery = loadProfileDimmingCurveDetails.LoadProfileDetails.StartupFadeToTargetStepSize;

                // Raised explicitly so that bindings on the child re-read all the values set
                // above.
                this.RaisePropertyChanged(nameof(LoadProfileViewModel));

                // The curve index is applied only when the property being edited is not the
                // dimming curve itself.
                if (PropertyName != PropertyEditorLang.DimmingCurve)
                {
                    dimmingCurveViewModel.CurveIndex = loadProfileDimmingCurveDetails.DimmingCurveDetails.CurveIndex;
                }

                // A missing or empty point list leaves the child's current curve unchanged.
                if (loadProfileDimmingCurveDetails.DimmingCurveDetails.CurvePoints is not null && loadProfileDimmingCurveDetails.DimmingCurveDetails.CurvePoints.Any())
                {
                    // A new collection is built and assigned as a whole, so the child sees one
                    // replacement rather than one change per point.
                    var dataPoints = new System.Collections.ObjectModel.ObservableCollection<OxyPlot.DataPoint>();
                    foreach (var curvePoint in loadProfileDimmingCurveDetails.DimmingCurveDetails.CurvePoints)
                    {
                        dataPoints.Add(new OxyPlot.DataPoint(curvePoint.X, curvePoint.Y));
                    }

                    dimmingCurveViewModel.DimmingCurveChartPoints = dataPoints;

                    // if device is not loaded the max range will be 0-255
                    // if device is loaded the max range will be  0-device max range
                    // we are making this bool false, so that user can edit the graph with
                    // these new brightness range.
                    dimmingCurveViewModel.CanReCalculateGraphWithNewBrightnessRange = false;
                }

                return true;
            }

            return false;
        }

        private CustomLoadProfileAndDimmingCurveDetails DeserializeDataFromSelectedFile(string filePath)
        {
            CustomLoadProfileAndDimmingCurveDetails loadProfileDimmingCurveDetails = null;
            // The reader is opened outside the try, so a file that can't be opened throws to
            // ExecuteReadFromFile's catch-all handler.
            using (var reader = new StreamReader(filePath))
            {
                try
                {
                    var data = reader.ReadToEnd();
                    JsonSerializerOptions fileSerializeOptions = new JsonSerializerOptions();
                    fileSerializeOptions.Converters.Add(new LoadProfileAndDimmingCurveDetailsJsonConverter());
                    // The custom converter defines the file layout. A JSON literal null
                    // deserializes to null, which the caller treats as a failed read.
                    loadProfileDimmingCurveDetails = JsonSerializer.Deserialize<CustomLoadProfileAndDimmingCurveDetails>(data, fileSerializeOptions);
                }
                catch (JsonException)
                {
                    // Each of the three handled exception types shows the same message and leaves
                    // the result null.
                    _ = dialogService.ShowErrorDialogAsync(PropertyEditorLang.OperationFailed, PropertyEditorLang.FileNotInProperFormat);
                }
                catch (NullReferenceException)
                {
                    _ = dialogService.ShowErrorDialogAsync(PropertyEditorLang.OperationFailed, PropertyEditorLang.FileNotInProperFormat);
                }
                catch (InvalidOperationException)
                {
                    _ = dialogService.ShowErrorDialogAsync(PropertyEditorLang.OperationFailed, PropertyEditorLang.FileNotInProperFormat);
                }
            }

            return loadProfileDimmingCurveDetails;
        }

        /// <summary>
        /// Saves the content to a file in json format.
        /// </summary>
        private void ExecuteSaveToFile()
        {
            Log.Trace("Entered ExecuteSaveToFile");

            try
            {
                // A child that is null contributes an empty details object, so a file can still be
                // written.
                var loadProfileDimmingCurveDetails = new CustomLoadProfileAndDimmingCurveDetails
                {
                    LoadProfileDetails = GetLoadProfileVmDetails(),
                    DimmingCurveDetails = GetDimmingCurveVmDetails()
                };
                JsonSerializerOptions fileSerializeOptions = new JsonSerializerOptions();
                fileSerializeOptions.Converters.Add(new LoadProfileAndDimmingCurveDetailsJsonConverter());
                fileSerializeOptions.WriteIndented = true;
                // IgnoreCycles writes null for a reference that would loop back on itself, instead
                // of throwing.
                fileSerializeOptions.ReferenceHandler = ReferenceHandler.IgnoreCycles;
                // Serializing before the save dialog means a serialization failure shows the save
                // error without ever asking for a path.
                string fileText = JsonSerializer.Serialize(loadProfileDimmingCurveDetails, fileSerializeOptions);

                string directoryPath = GetOrCreateStorageDirectoryForLoadProfile();
                string defaultFileName = GetDefaultFileName();

                var dialogOptions = new FileDialogOptions { Filter = supportedFileTypes, AddExtension = true, InitialDirectory = directoryPath, FileName = defaultFileName, OverwritePrompt = true };
                var actionConfirmed = dialogService.ShowSaveFileDialog(dialogOptions);

                if (actionConfirmed)
                {
                    // The extension follows the chosen filter. For example, "lamp" saved with
                    // index 2 becomes "lamp.txt", and "lamp.json" with index 1 stays as it is.
                    // EndsWith is case-sensitive, so "lamp.JSON" becomes "lamp.JSON.json".
                    string fileExt = dialogOptions.FilterIndex == 1 ? ".json" : ".txt";
                    string fileFullName = dialogOptions.FileName.EndsWith(fileExt) ? dialogOptions.FileName : dialogOptions.FileName + fileExt;
                    // WriteAllText replaces any existing file; the overwrite prompt set above is
                    // the only guard against that.
                    File.WriteAllText(fileFullName, fileText);
                }
            }
            catch (Exception e)
            {
                _ = dialogService.ShowErrorDialogAsync(PropertyEditorLang.OperationFailed, PropertyEditorLang.SavingInFileFailed);
                Log.Error(e);
            }

            Log.Trace("Exited ExecuteSaveToFile");
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Returns the storage directory for the load profile and dimming curve file.
        /// </summary>
        /// <returns></returns>
        private static string GetOrCreateStorageDirectoryForLoadProfile()
        {
            string dirPath = CommonData.LoadProfileDimmingCurveStorageDirectory;

            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(dirPath)) Directory.CreateDirectory(dirPath);

            return dirPath;
        }

        /// <summary>
        /// Returns the custom load profile load type details.
        /// </summary>
        /// <returns></returns>
        private CustomLoadProfileDetails GetLoadProfileVmDetails()
        {
            CustomLoadProfileDetails loadProfileDetails = new CustomLoadProfileDetails();

            if (loadProfileViewModel != null)
            {
                // Mirrors the field mapping in UpdateViewModelWithValueFromFile, so a saved file
                // reads back into the same properties.
                loadProfileDetails.LoadProfileIndex = loadProfileViewModel.LampProfileSelection;
                loadProfileDetails.LoadBrand = loadProfileViewModel.LoadBrand;
                loadProfileDetails.LoadModel = loadProfileViewModel.LoadModel;
                loadProfileDetails.LoadQuantity = loadProfileViewModel.LoadQuantity;
                loadProfileDetails.CustomNotes = loadProfileViewModel.CustomNotes;
                // Null when no load type is selected; on reading, a null name matches no load
                // type.
                loadProfileDetails.LoadTypeName = loadProfileViewModel.SelectedLoadType?.Name;
                loadProfileDetails.DimmingModeName = loadProfileViewModel.SelectedDimmingMode;
                // Written as a number, and read back by comparing it with 50.
                loadProfileDetails.MainsFrequency = loadProfileViewModel.MainsFrequency;
                loadProfileDetails.MinConduction = loadProfileViewModel.MinBrightness;
                loadProfileDetails.MaxConduction = loadProfileViewModel.MaxBrightness;
                loadProfileDetails.FadeWhenOnStepSize = loadProfileViewModel.SoftTurnOn;
                loadProfileDetails.FadeToOffStepSize = loadProfileViewModel.SoftTurnOff;
                loadProfileDetails.StartupDuration = loadProfileViewModel.KickstartDuration;
                loadProfileDetails.StartupConduction = loadProfileViewModel.KickstartBrightness;
                loadProfileDetails.StartupFadeStepSize = loadProfileViewModel.KickstartTurnOn;
                loadProfileDetails.StartupFadeToTargetStepSize = loadProfileViewModel.KickstartRecovery;
            }

            return loadProfileDetails;
        }

        /// <summary>
        /// Returns the custom dimming curve details.
        /// </summary>
        /// <returns></returns>
        private CustomDimmingCurveDetails GetDimmingCurveVmDetails()
        {
            CustomDimmingCurveDetails dimmingCurveDetails = new CustomDimmingCurveDetails();

            if (dimmingCurveViewModel != null)
            {
                dimmingCurveDetails.CurveIndex = dimmingCurveViewModel.CurveIndex;
                foreach (var curvePoint in dimmingCurveViewModel.DimmingCurveChartPoints)
                {
                    // Convert.ToInt32 rounds half to even, so an X of 2.5 is stored as 2 and 3.5
                    // as 4; any fraction in the chart points is lost.
                    dimmingCurveDetails.AddCurvePoints(Convert.ToInt32(curvePoint.X), Convert.ToInt32(curvePoint.Y));
                }
            }

            return dimmingCurveDetails;
        }

        private string GetDefaultFileName()
        {
            string fileName = string.Empty;
            // A disabled load profile section gives "CustomCurve_" followed by six ddMMyy digits
            // and ".json".
            if (!loadProfileViewModel.IsEnabled)
            {
                fileName = string.Format(CustomCurve + "_" + $"{DateTime.Now.ToString("ddMMyy")}" + ".json");
            }
            else
            {
                var loadBrand = loadProfileViewModel.LoadBrand;
                var loadModel = loadProfileViewModel.LoadModel;
                // Brand and model are cut to at most eight characters, so "ABCDEFGHIJ" becomes
                // "ABCDEFGH" and a name might read "ABCDEFGH_Model_4_50_" plus six date digits and
                // ".json".
                if (loadBrand.Length > 8) loadBrand = loadBrand.Substring(0, 8);
                if (loadModel.Length > 8) loadModel = loadModel.Substring(0, 8);
                fileName = string.Format($"{loadBrand}_{loadModel}_{loadProfileViewModel.LoadQuantity}_{loadProfileViewModel.MainsFrequency}_{DateTime.Now.ToString("ddMMyy")}.json");
            }

            return fileName;
        }

        /// <summary>
        /// Saves the data to device.
        /// </summary>
        private void SaveDetailsToDevice()
        {
            // No device communication happens here; the method only sets DialogResult to true,
            // which raises a change notification.
            DialogResult = true;
        }

        /// <summary>
        /// Checks whether the viewmodel can be closed.
        /// </summary>
        /// <returns></returns>
        private bool canCloseWindow()
        {
            // Unmodified children let the window close without asking.
            if (LoadProfileViewModel.IsModified || DimmingCurveViewModel.IsModified)
            {
                // Yes is passed as the default button, and the title combines the localized cancel
                // and edit words around the property name.
                var result = dialogService.ShowCustomDialog(
                    Common.Confirmation,
                    $"{Common.Cancel} {PropertyName} {Common.Edit}",
                    PropertyEditorLang.CancelMessage,
                    new[] { DialogButton.Yes, DialogButton.NoAndFocus },
                    DialogButton.Yes,
                    DialogType.Confirmation);

                // Closing is allowed only when Yes is pressed. Any other reason keeps the window
                // open.
                return result.Reason.Equals(DialogReason.Yes);
            }

            // Reached when neither child is modified.
            return true;
        }
        #endregion
    }
}
