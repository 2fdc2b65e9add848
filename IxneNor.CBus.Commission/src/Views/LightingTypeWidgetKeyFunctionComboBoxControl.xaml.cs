/*
 * Lets the user export and import a key input's custom function events as JSON or text files, and
 * shows the two file buttons only while the device is in custom-function mode. The device comes
 * from the DataContext, a PropertyEditorDynamicPropertyModel whose Target implements
 * INccKeyInputCustomFunctionSupport, and the button visibility is bound to its IsCustomFunction
 * observable on activation. Export packs the four event values (short press, short release, long
 * press, long release) into NccKeyInputCustomFunctionEventsDetails, serializes it, and writes it
 * to a file chosen in a save dialog. Import reads a chosen file, deserializes it and hands the
 * result back through SetCustomFunctionEvents. Both dialogs open in a shared storage directory
 * that is created on demand, and failures are logged and shown in error dialogs.
 */
using ReactiveUI;
using System;
using System.IO;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Splat;
using CBusCommissionIxneNorLanguage = IxneNor.CBus.Language.PropertyEditor;
using CBusCommissionIxneNorCore = IxneNor.CBus.Core.CommonData;
using System.Text.Json;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using IxneNor.CBus.PropertyEditor.Controls;
using InvalidOperationException = System.InvalidOperationException;

namespace IxneNor.CBus.Commission.Views
{
    /// <summary>
    /// Interaction logic for LightingTypeWidgetKeyFunctionComboBoxControl.xaml
    /// </summary>
    public partial class LightingTypeWidgetKeyFunctionComboBoxControl : BaseReactiveView<UserControl>
    {
        /// <summary>
        /// Resolved from the Splat locator in the constructor and used for every file and error
        /// dialog in this control.
        /// </summary>
        private readonly IDialogService dialogService;
        /// <summary>
        /// The first filter pair is the json entry and the second the txt entry; the export handler
        /// relies on this order when it maps FilterIndex to an extension.
        /// </summary>
        private const string supportedFileTypes = "json files (*.json)|*.json|txt files (*.txt)|*txt";

        /// <summary>
        /// Null when the DataContext is not that model or its Target lacks the interface; it is
        /// re-read on each access, so it follows DataContext changes.
        /// </summary>
        public INccKeyInputCustomFunctionSupport? NccKeyInputCustomFunctionSupport => (DataContext as PropertyEditorDynamicPropertyModel)?.Target as INccKeyInputCustomFunctionSupport;


        public LightingTypeWidgetKeyFunctionComboBoxControl()
        {
            InitializeComponent();
            dialogService = Locator.Current.GetService<IDialogService>();
            // ViewActivated runs on each activation, and the disposables passed to d are disposed
            // on deactivation, ending the bindings.
            this.WhenActivated(ViewActivated);
        }

        

        public void ViewActivated(Action<IDisposable> d)
        {
            var contextDevice = NccKeyInputCustomFunctionSupport;

            // With no device no bindings are made, so both buttons keep the visibility set in the
            // markup.
            if (contextDevice == null)
            {
                Log.Error($"DeviceModel of the DataContext of {nameof(LightingTypeWidgetKeyFunctionComboBoxControl)} cannot be null");
                return;
            }

            Func<bool, Visibility> visibilityConvertFunction = v => (v ? Visibility.Visible : Visibility.Collapsed);

            // The same observable drives both buttons, so import and export always appear and
            // disappear together.
            var customFunctionObs = contextDevice.IsCustomFunction();

            d(customFunctionObs.BindTo(CustomFunctionFileImportButton, v => v.Visibility,
                   visibilityConvertFunction));

            d(customFunctionObs.BindTo(CustomFunctionFileExportButton, v => v.Visibility,
                   visibilityConvertFunction));
        }

        private void CustomFunctionFileExportButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Assumes a device is present; a null here throws and is caught below. The
                // nullable tuple holds the events in the order short press, short release, long
                // press, long release.
                var customFunctionEvents = NccKeyInputCustomFunctionSupport!.GetCustomFunctionEvents();
                if (customFunctionEvents != null)
                {
                    var customFunctionEventsList = customFunctionEvents.Value;
                    var customFunctionEventsJson = new NccKeyInputCustomFunctionEventsDetails
                    {
                        ShortPressed = customFunctionEventsList.Item1,
                        ShortRelease = customFunctionEventsList.Item2,
                        LongPress = customFunctionEventsList.Item3,
                        LongRelease = customFunctionEventsList.Item4
                    };

                    var jsonString = JsonSerializer.Serialize(customFunctionEventsJson);
                    string customFunctionStorageDirectory = GetOrCreateStorageDirectoryForCustomKeyFunction();
                    // The default name carries the current day, month and two-digit year with no
                    // separators.
                    string fileName = $"CustomKeyFunction_{DateTime.Now:ddMMyy}.json";

                    var options = new FileDialogOptions()
                    {
                        Filter = supportedFileTypes,
                        AddExtension = true,
                        InitialDirectory = customFunctionStorageDirectory,
                        FileName = fileName,
                        OverwritePrompt = true,
                    };
                    var result = dialogService.ShowSaveFileDialog(options);

                    if (result)
                    {
                        // FilterIndex is 1-based, so 1 is the json entry and any other value is
                        // treated as txt; for example, typing "keys" with the txt filter writes
                        // "keys.txt".
                        string expectedExtensionType = options.FilterIndex == 1 ? ".json" : ".txt";
                        string exportedFileName = options.FileName.EndsWith(expectedExtensionType) ? options.FileName : options.FileName + expectedExtensionType;
                        File.WriteAllText(exportedFileName, jsonString);
                    }
                }
                else
                {
                    Log.Error($"Failed to get the custom function events of {nameof(LightingTypeWidgetKeyFunctionComboBoxControl)}");
                }
            }
            catch (Exception ex)
            {
                // Any failure while getting, serializing or writing the events ends here,
                // including a write error after the dialog closed.
                dialogService.ShowErrorDialogAsync(CBusCommissionIxneNorLanguage.OperationFailed,
                       CBusCommissionIxneNorLanguage.SavingInFileFailed);

                Log.Error(ex);
            }
        }

        private void CustomFunctionFileImportButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string customFunctionStorageDirectory = GetOrCreateStorageDirectoryForCustomKeyFunction();
                // The dialog opens in the storage directory, and the else branch only logs.
                if (customFunctionStorageDirectory != null)
                {
                    var options = new FileDialogOptions()
                    {
                        Filter = supportedFileTypes,
                        AddExtension = true,
                        InitialDirectory = customFunctionStorageDirectory,
                    };
                    var result = dialogService.ShowOpenFileDialog(options);

                    if (result)
                    {
                        // The dialog may return a path that does not exist; only the part after
                        // the last backslash is shown, so "folder\a.json" is reported as "a.json".
                        if (!File.Exists(options.FileName))
                        {
                            var inValidFile = options.FileName.Split("\\")[^1];
                            var inValidFileMessage = string.Format(CBusCommissionIxneNorLanguage.InvalidFileName, inValidFile);
                            dialogService.ShowErrorDialogAsync(CBusCommissionIxneNorLanguage.OperationFailed, inValidFileMessage);
                            return;
                        }

                        var deserializedData = DeserializeDataFromSelectedFile(options.FileName);
                        // A null result means the content was rejected and the user was already
                        // told, so nothing is applied to the device.
                        if (deserializedData != null)
                        {
                            NccKeyInputCustomFunctionSupport!.SetCustomFunctionEvents(deserializedData);
                        }
                    }
                }
                else
                {
                    Log.Error($"Failed to get the custom function events storage directory of {nameof(LightingTypeWidgetKeyFunctionComboBoxControl)}");
                }
            }
            catch (Exception ex)
            {
                // Exceptions not handled during deserialization, such as a failure opening the
                // file, are reported as a format problem.
                dialogService.ShowErrorDialogAsync(CBusCommissionIxneNorLanguage.OperationFailed,
                     CBusCommissionIxneNorLanguage.CustomFunctionFileNotInProperFormat);

                Log.Error(ex);             
            }
        }

        /// <summary>
        /// Returns the deserialized details, or null after showing a format error when the JSON is
        /// malformed or one of the other caught exceptions occurs; other exceptions reach the
        /// caller.
        /// </summary>
        private NccKeyInputCustomFunctionEventsDetails? DeserializeDataFromSelectedFile(string filePath)
        {
            var customFunctionEventsJson = new NccKeyInputCustomFunctionEventsDetails();
            // The reader is opened outside the try, so an error opening the file propagates to the
            // import handler's catch rather than being caught here.
            using (StreamReader r = new StreamReader(filePath))
            {
                try
                {
                    string json = r.ReadToEnd();
                    customFunctionEventsJson = JsonSerializer.Deserialize<NccKeyInputCustomFunctionEventsDetails>(json);
                }
                catch (JsonException ex)
                {
                    dialogService.ShowErrorDialogAsync(CBusCommissionIxneNorLanguage.OperationFailed,
                     CBusCommissionIxneNorLanguage.CustomFunctionFileNotInProperFormat);

                    return null;

                }
                catch (NullReferenceException ex)
                {
                    dialogService.ShowErrorDialogAsync(CBusCommissionIxneNorLanguage.OperationFailed,
                     CBusCommissionIxneNorLanguage.CustomFunctionFileNotInProperFormat);

                    return null;

                }
                catch (InvalidOperationException ex)
                {
                    dialogService.ShowErrorDialogAsync(CBusCommissionIxneNorLanguage.OperationFailed,
                     CBusCommissionIxneNorLanguage.CustomFunctionFileNotInProperFormat);

                    return null;
                }
            }
            return customFunctionEventsJson;
        }

        /// <summary>
        /// Creates the configured directory when it is absent and returns its path; errors from
        /// CreateDirectory propagate to the calling handler's catch.
        /// </summary>
        private static string GetOrCreateStorageDirectoryForCustomKeyFunction()
        {
            var customFunctionStorageDirectory = CBusCommissionIxneNorCore.CustomKeyFunctionsStorageDirectory;

            if (!Directory.Exists(customFunctionStorageDirectory))
                Directory.CreateDirectory(customFunctionStorageDirectory);

            return customFunctionStorageDirectory;
        }
    }
}
