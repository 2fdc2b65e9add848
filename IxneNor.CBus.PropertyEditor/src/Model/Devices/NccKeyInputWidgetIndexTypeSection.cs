/*
 * Backs one widget entry under a key in the property editor: it shows and edits the widget's
 * index, type and key function, and runs the add and remove widget commands. Selections are not
 * applied locally; the setters forward them to the key section or the parent device, which own the
 * widget data. The parent's refresh event rebuilds the index and type option lists and resyncs the
 * selections. A change to the key function first offers to set the opposite function on the paired
 * key's widget, then reports the new function to the parent. Any property change marks the parent
 * device as modified.
 */
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.Services;
using Splat;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DynamicData.Binding;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

    /// <summary>
    /// The parent device and key section are held for the object's whole life; Dispose detaches
    /// from the parent's refresh event.
    /// </summary>
    public class NccKeyInputWidgetIndexTypeSection : BasePropertyEditorObject, INccKeyInputCustomFunctionSupport, IActivatableViewModel, IDisposable
    {
        /// <summary>
        /// Created lazily by the Log property and cleared again in Dispose.
        /// </summary>
        private NLog.Logger? _logger = null;
        /// <summary>
        /// Makes Dispose run its cleanup only once.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Holds the subscriptions made in the constructor; disposed together in Dispose.
        /// </summary>
        protected readonly CompositeDisposable _modelDisposable;
        private readonly IDialogService _dialogService;
        private readonly INccKeyInputWidgetParent _parentDevice;
        private readonly INccKeyInputWidgetKeyOwner _keySection;
        private readonly BaseNccKeyInputWidget? _widget;

        /// <summary>
        /// Backing fields for the selections. The public setters also push the change out, while
        /// the refresh handler writes these fields directly so that no change request is sent back.
        /// </summary>
        private int _widgetIndexSelected;
        private NccKeyInputWidgetType _widgetTypeSelected;

        /// <summary>
        /// Option lists rebuilt on every refresh and exposed through read-only wrappers.
        /// </summary>
        private readonly List<KeyValueSelectionPair> _widgetIndexItems = new List<KeyValueSelectionPair>();
        private readonly List<NccKeyInputWidgetTypeKeyValueSelectionPair> _widgetTypeItems = new List<NccKeyInputWidgetTypeKeyValueSelectionPair>();

        [Browsable(false)]
        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public NccKeyInputWidgetIndexTypeSection(BaseNccKeyInputWidget widget, INccKeyInputWidgetParent parentDevice, INccKeyInputWidgetKeyOwner keySection)
        {
            Log.Trace($"Entered {nameof(NccKeyInputWidgetIndexTypeSection)}");

            _modelDisposable = new();
            _dialogService = Splat.Locator.Current.GetService<IDialogService>();

            _widget = widget;
            _parentDevice = parentDevice;
            _keySection = keySection;

            // Unsubscribed in Dispose; until then the parent device keeps a reference to this
            // object through the handler.
            parentDevice.KeySectionRefreshTriggered += KeySectionRefreshTriggeredHandler;

            if (_widget is not null)
            {
                _widgetIndexSelected = _widget.WidgetIndex;
                _widgetTypeSelected = _widget.ClassWidgetType;
            }

            // The widget index is zero-based, so index 0 with type Lighting gives "1 - Lighting"
            // inside the resource format string.
            DisplayName = string.Format(PropertyEditor.KeyInputUnit_WidgetX, $"{widget.WidgetIndex + 1} - {widget.ClassWidgetType}");

            this.WhenActivated(ViewActivated);

            // Every raised property change ends in SetIsModified, which forwards to the parent
            // device.
            this.WhenAnyPropertyChanged()
                .Subscribe(x => x.SetIsModified())
                .DisposeWith(_modelDisposable);

            // WhenAnyValue emits the current value on subscription; Skip(1) keeps construction
            // itself from prompting for a complementary function or sending an update to the
            // parent. The async lambda is not awaited by the subscription, but inside it the
            // complementary step finishes before the parent is told about the new function.
            this.WhenAnyValue(x => x.KeyFunctionProxy)
                .Skip(1)
                .Subscribe(async x =>
                {
                    await Complementary_EvaluateFunction();
                    _parentDevice.UpdateWidgetFunction(WidgetIndexSelected, x);
                })
                .DisposeWith(_modelDisposable);

            // The add command is enabled only while the key section reports CanAddWidget as true.
            var canAddWidgetObservableProperty = keySection
                .WhenAnyValue(x => x.CanAddWidget);

            AddWidgetCommand = ReactiveCommand.Create((Unit _) =>
            {
                // Both indexes are read when the command runs, not when it is created; the key
                // index is used only for the trace.
                var keyIndex = keySection.KeyIndex;
                var widgetIndex = widget.WidgetIndex;

                Log.Trace($"Add: {keyIndex}/{widgetIndex}");
                keySection.AddWidget(widgetIndex);

                return Unit.Default;
            }, canAddWidgetObservableProperty);

            // Unlike add, remove has no can-execute observable, so it is always enabled.
            RemoveWidgetCommand = ReactiveCommand.Create((Unit _) =>
            {
                var keyIndex = keySection.KeyIndex;
                var widgetIndex = widget.WidgetIndex;

                Log.Trace($"Remove: {keyIndex}/{widgetIndex}");
                keySection.RemoveWidget(widgetIndex);

                return Unit.Default;
            });

            Log.Trace($"Exited {nameof(NccKeyInputWidgetIndexTypeSection)}");
        }

        /// <summary>
        /// Sends the request to the parent device using the widget's current index, not the
        /// selected field, together with the owning key index.
        /// </summary>
        private void ChangeWidgetType(NccKeyInputWidgetType newType)
        {
            var keyIndex = _keySection.KeyIndex;
            var existingWidgetIndex = _widget.WidgetIndex;
            var existingType = _widget.ClassWidgetType;

            Log.Trace($"ChangeWidgetType: {keyIndex}/{existingWidgetIndex}/{existingType} -> {newType}");

            _parentDevice.ChangeWidgetType(existingWidgetIndex, newType, keyIndex);
        }

        /// <summary>
        /// The key section performs the move from the widget's current index to the new one.
        /// </summary>
        private void ChangeWidgetIndex(int newIndex)
        {
            var keyIndex = _keySection.KeyIndex;
            var existingWidgetIndex = _widget.WidgetIndex;

            Log.Trace($"ChangeWidgetIndex: {keyIndex}/{existingWidgetIndex} -> {newIndex}");
            _keySection.ChangeWidgetIndex(existingWidgetIndex, newIndex);
        }

        /// <summary>
        /// Receives every key section of the device and picks out the one whose KeyIndex matches
        /// this widget's key.
        /// </summary>
        private void KeySectionRefreshTriggeredHandler(IEnumerable<NccKeyInputWidgetKeySection> keySection)
        {
            _widgetIndexItems.Clear();

            var hasWidgetWithMultipleFunctions = false;
            var keyItem = keySection.FirstOrDefault(x => x.KeyIndex == _keySection.KeyIndex);
            if(keyItem is not null)
            {
                // The flag is set when a different widget on the same key is MultipleFunctions or
                // Ramping; it later decides whether Complementary can be chosen.
                if (keyItem.WidgetsCollection.Any(x => x.Widget.WidgetIndex != Widget.WidgetIndex && (x.Widget.ClassWidgetType == NccKeyInputWidgetType.MultipleFunctions || x.Widget.ClassWidgetType == NccKeyInputWidgetType.Ramping)))
                {
                    hasWidgetWithMultipleFunctions = true;
                }
            }

            // There are 16 widget slots, 0 to 15. A slot is disabled if any widget on this key
            // already uses it, this widget's own slot included, or if the parent's widget cache
            // holds a Complementary widget at that index. Example: with this widget at 2 and
            // another at 5 on the key, slots 2 and 5 are disabled.
            for (var i = 0; i < 16; i++)
            {
                var isWidgetIndexInUse = keyItem is not null && keyItem.WidgetsCollection.Any(x => x.Widget.WidgetIndex == i);
                // Lookup returns an optional value, so both the null check and HasValue are needed
                // before reading its type.
                var widget = _parentDevice.ReadonlyWidgetSourceCache.Lookup(i);
                var isWidgetComplementary = false;
                if (widget != null
                    && widget.HasValue
                    && widget.Value.ClassWidgetType == NccKeyInputWidgetType.Complementary)
                {
                    isWidgetComplementary = true;
                }
                _widgetIndexItems.Add(new KeyValueSelectionPair() { SelectedValue = i, DisplayValue = string.Format(PropertyEditor.KeyInputUnit_WidgetX, $"{i + 1}"), IsDisabled = isWidgetComplementary || isWidgetIndexInUse});
            }

            _widgetTypeItems.Clear();
            // Every enum value except AnalogButton becomes an option. Ten types are always
            // enabled. Complementary is disabled by default; when another MultipleFunctions or
            // Ramping widget is on the key, it is disabled only if the parent reports this widget
            // as configured in any profile's keys. Any other enum value is disabled.
            foreach (NccKeyInputWidgetType itemType in Enum.GetValues(typeof(NccKeyInputWidgetType)))
            {
                if (itemType == NccKeyInputWidgetType.AnalogButton)
                {
                    continue;
                }

                var itemText = NccKeyInputWidgetConstants.ToDisplayNccKeyInputWidgetType(itemType);
                var isConfiguredInKeyCollection = hasWidgetWithMultipleFunctions
                                                    ? _parentDevice.IsWidgetConfiguredInAnyProfileKeys(Widget.WidgetIndex, _keySection.KeyIndex)
                                                    : true;
              
                var isTypeDisabled = itemType switch
                {
                    NccKeyInputWidgetType.MultipleFunctions => false,
                    NccKeyInputWidgetType.Lighting => false,
                    NccKeyInputWidgetType.Shutter => false,
                    NccKeyInputWidgetType.App => false,
                    NccKeyInputWidgetType.Audio => false,
                    NccKeyInputWidgetType.Enable => false,
                    NccKeyInputWidgetType.AnalogButton => false,
                    NccKeyInputWidgetType.RGB => false,
                    NccKeyInputWidgetType.Ramping => false,
                    NccKeyInputWidgetType.HVAC => false,
                    NccKeyInputWidgetType.Complementary => isConfiguredInKeyCollection,
                    _ => true,
                };

                _widgetTypeItems.Add(new NccKeyInputWidgetTypeKeyValueSelectionPair() { SelectedValue = itemType, DisplayValue = itemText, IsDisabled = isTypeDisabled });
            }

            // Written to the fields, not the setters, so the refresh does not trigger
            // ChangeWidgetIndex or ChangeWidgetType and raises no property change.
            _widgetIndexSelected = _widget.WidgetIndex;
            _widgetTypeSelected = _widget.ClassWidgetType;
        }

        #region Complementary widget handling

        /// <summary>
        /// Pairs each even key with the next odd key: 0↔1, 6↔7, and by the formula 10↔11, 11↔10.
        /// </summary>
        private static int Complementary_GetPairedKeyNumber(int keyIndex)
        {
            return keyIndex switch
            {
                0 => 1,
                1 => 0,
                2 => 3,
                3 => 2,
                4 => 5,
                5 => 4,
                6 => 7,
                7 => 6,
                _ => keyIndex + (keyIndex % 2 == 0 ? 1 : -1),
            };
        }

        /// <summary>
        /// Maps a function to its opposite in both directions, e.g. TurnOn↔TurnOff. Null means the
        /// function has no counterpart and stops the complementary step.
        /// </summary>
        private static NccKeyInputWidgetCustomFunctionType? Complementary_GetPairFunc(NccKeyInputWidgetCustomFunctionType keyFunc)
        {
            return keyFunc switch
            {
                NccKeyInputWidgetCustomFunctionType.TurnOn => NccKeyInputWidgetCustomFunctionType.TurnOff,
                NccKeyInputWidgetCustomFunctionType.TurnOff => NccKeyInputWidgetCustomFunctionType.TurnOn,
                NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValueSpecificLevel => NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValueSpecificLevel,
                NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValueSpecificLevel => NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValueSpecificLevel,
                NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValuePreset1 => NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValuePreset1,
                NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValuePreset1 => NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValuePreset1,
                NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValuePreset2 => NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValuePreset2,
                NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValuePreset2 => NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValuePreset2,
                NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValuePreset3 => NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValuePreset3,
                NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValuePreset3 => NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValuePreset3,
                NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValuePreset4 => NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValuePreset4,
                NccKeyInputWidgetCustomFunctionType.OffStateLevelSetValuePreset4 => NccKeyInputWidgetCustomFunctionType.OnStateLevelSetValuePreset4,
                NccKeyInputWidgetCustomFunctionType.MoveStop => NccKeyInputWidgetCustomFunctionType.StopMoveUpDown,
                NccKeyInputWidgetCustomFunctionType.StopMoveUpDown => NccKeyInputWidgetCustomFunctionType.MoveStop,
                NccKeyInputWidgetCustomFunctionType.OpenSetValuePreset1 => NccKeyInputWidgetCustomFunctionType.CloseSetValuePreset1,
                NccKeyInputWidgetCustomFunctionType.CloseSetValuePreset1 => NccKeyInputWidgetCustomFunctionType.OpenSetValuePreset1,
                NccKeyInputWidgetCustomFunctionType.OpenSetValuePreset2 => NccKeyInputWidgetCustomFunctionType.CloseSetValuePreset2,
                NccKeyInputWidgetCustomFunctionType.CloseSetValuePreset2 => NccKeyInputWidgetCustomFunctionType.OpenSetValuePreset2,
                NccKeyInputWidgetCustomFunctionType.SetUpSetPoint => NccKeyInputWidgetCustomFunctionType.SetDownSetPoint,
                NccKeyInputWidgetCustomFunctionType.SetDownSetPoint => NccKeyInputWidgetCustomFunctionType.SetUpSetPoint,
                NccKeyInputWidgetCustomFunctionType.EngagePreset2 => NccKeyInputWidgetCustomFunctionType.DisengagePreset2,
                NccKeyInputWidgetCustomFunctionType.DisengagePreset2 => NccKeyInputWidgetCustomFunctionType.EngagePreset2,
                NccKeyInputWidgetCustomFunctionType.EngagePreset1 => NccKeyInputWidgetCustomFunctionType.DisengagePreset1,
                NccKeyInputWidgetCustomFunctionType.DisengagePreset1 => NccKeyInputWidgetCustomFunctionType.EngagePreset1,
                NccKeyInputWidgetCustomFunctionType.IncreaseHeatingVacationMode => NccKeyInputWidgetCustomFunctionType.DecreaseHeatingVacationMode,
                NccKeyInputWidgetCustomFunctionType.DecreaseHeatingVacationMode => NccKeyInputWidgetCustomFunctionType.IncreaseHeatingVacationMode,
                NccKeyInputWidgetCustomFunctionType.IncreaseHeatingOperatingMode => NccKeyInputWidgetCustomFunctionType.DecreaseHeatingOperatingMode,
                NccKeyInputWidgetCustomFunctionType.DecreaseHeatingOperatingMode => NccKeyInputWidgetCustomFunctionType.IncreaseHeatingOperatingMode,
                NccKeyInputWidgetCustomFunctionType.IncreaseCoolingVacationMode => NccKeyInputWidgetCustomFunctionType.DecreaseCoolingVacationMode,
                NccKeyInputWidgetCustomFunctionType.DecreaseCoolingVacationMode => NccKeyInputWidgetCustomFunctionType.IncreaseCoolingVacationMode,
                NccKeyInputWidgetCustomFunctionType.IncreaseCoolingOperatingMode => NccKeyInputWidgetCustomFunctionType.DecreaseCoolingOperatingMode,
                NccKeyInputWidgetCustomFunctionType.DecreaseCoolingOperatingMode => NccKeyInputWidgetCustomFunctionType.IncreaseCoolingOperatingMode,
                _ => null,
            };
        }

        /// <summary>
        /// A prompt appears only when the parent says complementary handling applies, the function
        /// has a pair, the paired key has a widget at the selected index, and that widget's
        /// function differs. Example: TurnOn on key index 2 offers TurnOff for key index 3.
        /// </summary>
        private async Task Complementary_EvaluateFunction()
        {
            NccKeyInputWidgetCustomFunctionType compKeyFunc = default;
            var srcKeyFunc = KeyFunctionProxy;

            if (_parentDevice.ShouldEvaluateComplementary()
                && Complementary_GetPairFunc(srcKeyFunc) is NccKeyInputWidgetCustomFunctionType func)
            {
                compKeyFunc = func;

                var srcKeyIndex = _keySection.KeyIndex;
                var compKeyIndex = Complementary_GetPairedKeyNumber(srcKeyIndex);

                var widgetToUpdate = _parentDevice.GetComplementaryWidget(compKeyIndex, WidgetIndexSelected);
                if (widgetToUpdate != null && widgetToUpdate.KeyFunction != compKeyFunc)
                {
                    // Key numbers in the message are one-based, so key index 2 is shown as key 3.
                    var result = await _dialogService.ShowConfirmationDialogAsync("Set Complementary Function?", $"You selected function {srcKeyFunc} for key {srcKeyIndex + 1}. " +
                        $"Would you like to set the complementary function {compKeyFunc} for key {compKeyIndex + 1}", DialogButton.Yes);

                    // A null result or any reason other than Yes leaves the paired key unchanged.
                    if (result != null && result.Reason == DialogReason.Yes)
                    {
                        await Complementary_SetWidget(WidgetIndexSelected, WidgetTypeSelected, compKeyIndex, compKeyFunc);
                    }
                }
            }
        }

        /// <summary>
        /// Looks the paired widget up again rather than reusing the caller's instance. If its type
        /// differs, the type is changed first and the widget looked up again, so the function is
        /// set on whatever the lookup returns after the change. If the types match, the parent
        /// changes the function directly. If no widget is found, an information dialog is shown
        /// instead.
        /// </summary>
        private async Task Complementary_SetWidget(int srcWidgetIndex, NccKeyInputWidgetType srcWidgetType, int compKeyIndex, NccKeyInputWidgetCustomFunctionType compKeyFunc)
        {
            var widgetToUpdate = _parentDevice.GetComplementaryWidget(compKeyIndex, srcWidgetIndex);
            if (widgetToUpdate != null)
            {
                var needsUpdate = widgetToUpdate.ClassWidgetType != srcWidgetType;
                
                if (needsUpdate)
                {
                    _parentDevice.ChangeWidgetType(widgetToUpdate.WidgetIndex, srcWidgetType, compKeyIndex);
                    widgetToUpdate = _parentDevice.GetComplementaryWidget(compKeyIndex, srcWidgetIndex);
                    
                    if(widgetToUpdate != null)
                    {
                        widgetToUpdate.KeyFunction = compKeyFunc;
                    }
                }
                else
                {
                    _parentDevice.ChangeKeyWidgetFunctionType(compKeyIndex, widgetToUpdate.WidgetIndex, compKeyFunc);
                }
            }
            else
            {
                await _dialogService.ShowInformationDialogAsync(PropertyEditor.NccKeyInput_Complementary_Setting, PropertyEditor.NccKeyInput_Complementary_ErrorMessage);
            }
        }
        #endregion // Complementary widget handling

        /// <summary>
        /// Returns an empty string, so any display that falls back to ToString shows nothing for
        /// this object.
        /// </summary>
        public override string ToString() => string.Empty;

        /// <summary>
        /// The modified flag belongs to the parent device, not to this section.
        /// </summary>
        protected override void SetIsModified()
        {
            _parentDevice.RaiseIsModified();
        }

        protected override bool GetDefaultIsExpaned()
        {
            return true;
        }

        /// <summary>
        /// KeyFunctionProxy is shown or hidden by the same rule the widget applies to its own
        /// KeyFunction.
        /// </summary>
        public override bool GetPropertyVisibility(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(KeyFunctionProxy):
                    return _widget.GetPropertyVisibility(nameof(_widget.KeyFunction));

                default:
                    return base.GetPropertyVisibility(propertyname);
            }
        }

        /// <summary>
        /// KeyFunctionProxy always offers a fixed value list, which comes from the widget's valid
        /// function list.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch(propertyname)
            {
                case nameof(KeyFunctionProxy):
                    return true;

                default:
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(KeyFunctionProxy):
                    return _widget.GetValidKeyFunctionDisplayList();

                default:
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }

        #region Properties

        /// <summary>
        /// The setter stores the value, asks the key section to move the widget, then raises the
        /// change, which also marks the parent modified.
        /// </summary>
        [Browsable(false)]
        public int WidgetIndexSelected
        {
            get => _widgetIndexSelected;
            set
            {
                _widgetIndexSelected = value;
                ChangeWidgetIndex(value);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Same order as WidgetIndexSelected, but the parent device performs the type change.
        /// </summary>
        [Browsable(false)]
        public NccKeyInputWidgetType WidgetTypeSelected
        {
            get => _widgetTypeSelected;
            set
            {
                _widgetTypeSelected = value;
                ChangeWidgetType(value);
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Has no backing field; it reads and writes the widget's KeyFunction. Raising the change
        /// here is what feeds the constructor's complementary and parent-update subscription.
        /// </summary>
        [Display(Name = "KeyInputUnit_Function",
            Description = "KeyInputUnit_FunctionDescription",
            ResourceType = typeof(PropertyEditor),
            Order = 0)]
        [Editor(typeof(LightingTypeWidgetKeyFunctionComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public NccKeyInputWidgetCustomFunctionType KeyFunctionProxy
        {
            get => _widget.KeyFunction;

            set
            {
                _widget.KeyFunction = value;
                this.RaisePropertyChanged();
            }
        }

        [PromoteObject]
        [Browsable(true)]
        public BaseNccKeyInputWidget Widget => _widget;

        /// <summary>
        /// Each access wraps the current list in a new read-only view over the same list, so items
        /// added by a later refresh show through it.
        /// </summary>
        [Browsable(false)]
        public ReadOnlyCollection<KeyValueSelectionPair> WidgetIndexItems { get => new ReadOnlyCollection<KeyValueSelectionPair>(_widgetIndexItems); }

        [Browsable(false)]
        public ReadOnlyCollection<NccKeyInputWidgetTypeKeyValueSelectionPair> WidgetTypeItems { get => new ReadOnlyCollection<NccKeyInputWidgetTypeKeyValueSelectionPair>(_widgetTypeItems); }

        [Browsable(false)]
        public ReactiveCommand<Unit, Unit> AddWidgetCommand { get; init; }

        [Browsable(false)]
        public ReactiveCommand<Unit, Unit> RemoveWidgetCommand { get; init; }

        #endregion // Properties

        /// <summary>
        /// Override point for derived classes; here it only logs on activation.
        /// </summary>
        protected virtual void ViewActivated(CompositeDisposable viewDisposable)
        {
            Log.Trace("Entered ViewActivated");
        }

        #region Logger
        [Browsable(false)]
        public NLog.Logger Log { get => _logger ?? (_logger = GetClassLogger()); }

        /// <summary>
        /// Virtual so a derived class can supply its own logger.
        /// </summary>
        virtual public NLog.Logger GetClassLogger()
        {
            return NLog.LogManager.GetCurrentClassLogger();
        }
        #endregion

        #region INccKeyInputCustomFunctionSupport

        (int shortPressed, int shortRelease, int longPress, int longRelease)? INccKeyInputCustomFunctionSupport.GetCustomFunctionEvents()
        {
            // Returns the four event values as ints only for a lighting widget that has an events
            // section; any other widget yields null.
            if(Widget is NccKeyInputWidgetLighting lightingWidget && lightingWidget.CustomFunctionEvents is NccKeyInputCustomFunctionEventsSection functionsEvents)
            {
                return (shortPressed: (int)functionsEvents.ShortPress, shortRelease: (int)functionsEvents.ShortRelease, longPress: (int)functionsEvents.LongPress, longRelease: (int)functionsEvents.LongRelease);
            }

            return null;
        }

        /// <summary>
        /// All four values are checked against the micro function enum before anything is assigned,
        /// so invalid input throws without a partial update. A widget that is not lighting, or that
        /// has no events section, also throws.
        /// </summary>
        void INccKeyInputCustomFunctionSupport.SetCustomFunctionEvents(NccKeyInputCustomFunctionEventsDetails customFunctionDetails)
        {
            if (Widget is NccKeyInputWidgetLighting lightingWidget
                && Enum.IsDefined(typeof(NccKeyInputWidgetMicroFunctionType), customFunctionDetails.ShortPressed)
                && Enum.IsDefined(typeof(NccKeyInputWidgetMicroFunctionType), customFunctionDetails.LongPress)
                && Enum.IsDefined(typeof(NccKeyInputWidgetMicroFunctionType), customFunctionDetails.ShortRelease)
                && Enum.IsDefined(typeof(NccKeyInputWidgetMicroFunctionType), customFunctionDetails.LongRelease)
                && lightingWidget.CustomFunctionEvents is NccKeyInputCustomFunctionEventsSection functionEvents)
            {
                functionEvents.ShortPress = (NccKeyInputWidgetMicroFunctionType)customFunctionDetails.ShortPressed;
                functionEvents.LongPress = (NccKeyInputWidgetMicroFunctionType)customFunctionDetails.LongPress;
                functionEvents.ShortRelease = (NccKeyInputWidgetMicroFunctionType)customFunctionDetails.ShortRelease;
                functionEvents.LongRelease = (NccKeyInputWidgetMicroFunctionType)customFunctionDetails.LongRelease;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(customFunctionDetails), "Invalid custom key function events value.");
            }
        }

        /// <summary>
        /// Emits the current function at once and then on each change; true only for TurnOnOff,
        /// RampOnOff, MoveUpDown and OnStateLevelAdjustRelative.
        /// </summary>
        IObservable<bool> INccKeyInputCustomFunctionSupport.IsCustomFunction()
        {
            return this.WhenAnyValue(x => x.KeyFunctionProxy)
                       .Select(x => x switch
                       {
                           NccKeyInputWidgetCustomFunctionType.TurnOnOff => true,
                           NccKeyInputWidgetCustomFunctionType.RampOnOff => true,
                           NccKeyInputWidgetCustomFunctionType.MoveUpDown => true,
                           NccKeyInputWidgetCustomFunctionType.OnStateLevelAdjustRelative => true,
                           _ => false
                       }); 
        }

        #endregion // INccKeyInputCustomFunctionSupport

        #region Dispose

        /// <summary>
        /// With disposing false, only the flag is set; subscriptions, the activator and the event
        /// hookup are released only on the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    Log.Trace("Entered Dispose");

                    Activator.Dispose();
                    _modelDisposable.Dispose();
                    // Detaching here stops the parent device from calling into a disposed section
                    // on later refreshes.
                    _parentDevice.KeySectionRefreshTriggered -= KeySectionRefreshTriggeredHandler;
                    _logger = null;
                }

                _disposedValue = true;
            }
        }

        /// <summary>
        /// Implemented explicitly, so callers must go through IDisposable to dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion Dispose
    }
}
