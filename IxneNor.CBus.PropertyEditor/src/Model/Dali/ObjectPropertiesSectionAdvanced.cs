/*
 * Exposes the advanced settings of a DALI line object to a property grid: min/max logic, up to two
 * of sixteen logic groups, and three soft ramp times tied to a primary control function preset.
 * InitialiseToObjectPropertiesSection loads a DaliLineObjectPropertyResponse into an instance
 * through the property setters, and SerialiseToDaliLineObjectProperties copies the values back
 * out. Most setters mark the owning editor modified and raise change notifications so the grid
 * re-reads filtered lists, visibility and linked values. Picking a preset rewrites the three ramp
 * times, while editing any ramp time re-derives the preset from the combination. Assigning any
 * logic group forces the linked application group membership on and locks its toggle, undoing it
 * when both assignments are cleared.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ReactiveUI;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.PropertyEditor.Model.Dali
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;
    using GridPropertyEditor = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;

    /// <summary>
    /// ExpandableObjectConverter lets the grid show this section as an expandable node whose child
    /// rows are the browsable properties below.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ObjectPropertiesSectionAdvanced : BasePropertyEditorObject
    {
        /// <summary>
        /// Sentinel for "no logic group"; its list entry comes first, and the bitmask getter skips
        /// it so it never indexes the BitArray.
        /// </summary>
        private const int UNUSED_LOGIC_ASSIGNMENT = -1;
        /// <summary>
        /// InitialiseToObjectPropertiesSection compares the loaded configuration against this with
        /// &gt;= to set IsDaliFadeSupported, which shows or hides the four ramp properties.
        /// </summary>
        private static readonly ConfigVersion DALI_FADE_MIN_VERSION = new() { Major = 1, Minor = 6 };
        private readonly bool _isLogicSectionVisible;
        private readonly IPropertyEditorObject _sectionBasePropertyEditor;
        private readonly DaliObservableApplicationGroupMember _sectionObservableApplicationGroup;
        /// <summary>
        /// Stays null until UpdateDisableCbusToDaliMappingState itself switches IsMember on. Only
        /// then does clearing both assignments switch it back off, so a membership the user set
        /// beforehand is left alone.
        /// </summary>
        private bool? _restoreDisableDaliCbusMappingToFalse = null;
        private int _logicAssignment1 = UNUSED_LOGIC_ASSIGNMENT;
        private int _logicAssignment2 = UNUSED_LOGIC_ASSIGNMENT;
        private bool _minMaxLogic = true;
        private bool _isDaliFadeSupported = false;
        /// <summary>
        /// The starting combination 0.7 s / 0.7 s / 2.8 s matches neither the push button nor the
        /// scene pattern, so CUSTOM agrees with it.
        /// </summary>
        private int _primaryControlFunction = (int)PrimaryControlFunctionOptions.CUSTOM;
        private int _softTurnOn = (int)SoftRampTimeOptions._07;
        private int _softTurnOff = (int)SoftRampTimeOptions._07;
        private int _softEndRamp = (int)SoftRampTimeOptions._28;
        /// <summary>
        /// These lists are filled once in the constructor and handed to the grid by
        /// GetStandardValuesForProperty.
        /// </summary>
        private readonly List<BoolKeyValueSelectionPair> _minMaxLogicItems = new();
        private readonly List<KeyValueSelectionPair> _logicAssignmentItems = new();
        private readonly List<KeyValueSelectionPair> _primaryControlFunctionItems = new();
        private readonly List<KeyValueSelectionPair> _softRampItems = new();
        
        
        /// <summary>
        /// propertyEditor receives the IsModified flag from setters, observableApplicationGroup is
        /// the membership that logic assignments override, and isLogicSectionVisible fixes the
        /// logic rows' visibility for the object's lifetime.
        /// </summary>
        public ObjectPropertiesSectionAdvanced(IPropertyEditorObject propertyEditor, DaliObservableApplicationGroupMember observableApplicationGroup, bool isLogicSectionVisible)
        {
            _sectionBasePropertyEditor = propertyEditor;
            _sectionObservableApplicationGroup = observableApplicationGroup;
            _isLogicSectionVisible = isLogicSectionVisible;

            // fill with true/false, display min/max
            _minMaxLogicItems.Add(new BoolKeyValueSelectionPair { SelectedValue = true, DisplayValue = PropertyEditor.MIN });
            _minMaxLogicItems.Add(new BoolKeyValueSelectionPair { SelectedValue = false, DisplayValue = PropertyEditor.MAX });

            // fill with -1...15, display logicgroup xy/off
            _logicAssignmentItems.Add(new KeyValueSelectionPair { SelectedValue = UNUSED_LOGIC_ASSIGNMENT, DisplayValue = PropertyEditor.UnusedApplicationName });

            // One entry per bitmask bit. Labels are one-based, so value 0 is shown as group 1; the
            // stored value is also the bit index used by LogicAssignmentBitmask16.
            for (var value = 0; value < BitmaskUtilities.BITMASK16_BITCOUNT; value++)
            {
                _logicAssignmentItems.Add(new KeyValueSelectionPair { SelectedValue = value, DisplayValue = string.Format(PropertyEditor.Logic_LogicGroup, value+1) });
            }

            // fill with push button, scene operation, custom
            _primaryControlFunctionItems.Add(new KeyValueSelectionPair { SelectedValue = (int)PrimaryControlFunctionOptions.PUSH_BUTTON, DisplayValue = "Push Button Dimming" });
            _primaryControlFunctionItems.Add(new KeyValueSelectionPair { SelectedValue = (int)PrimaryControlFunctionOptions.SCENE_CONTROL, DisplayValue = "Scene Operations" });
            _primaryControlFunctionItems.Add(new KeyValueSelectionPair { SelectedValue = (int)PrimaryControlFunctionOptions.CUSTOM, DisplayValue = "Custom" });

            // fill labels with soft ramp time options
            _softRampItems.Add(new KeyValueSelectionPair { SelectedValue = (int)SoftRampTimeOptions._instant, DisplayValue = "Instant" });
            _softRampItems.Add(new KeyValueSelectionPair { SelectedValue = (int)SoftRampTimeOptions._07, DisplayValue = "0.7 s" });
            _softRampItems.Add(new KeyValueSelectionPair { SelectedValue = (int)SoftRampTimeOptions._10, DisplayValue = "1.0 s" });
            _softRampItems.Add(new KeyValueSelectionPair { SelectedValue = (int)SoftRampTimeOptions._14, DisplayValue = "1.4 s" });
            _softRampItems.Add(new KeyValueSelectionPair { SelectedValue = (int)SoftRampTimeOptions._20, DisplayValue = "2.0 s" });
            _softRampItems.Add(new KeyValueSelectionPair { SelectedValue = (int)SoftRampTimeOptions._28, DisplayValue = "2.8 s" });
            _softRampItems.Add(new KeyValueSelectionPair { SelectedValue = (int)SoftRampTimeOptions._40, DisplayValue = "4.0 s" });
            _softRampItems.Add(new KeyValueSelectionPair { SelectedValue = (int)SoftRampTimeOptions._57, DisplayValue = "5.7 s" });
        }

        [Browsable(true)]
        [Display(Name = "Dali_MinMaxLogic", Description = "Dali_MinMaxLogicDescription", ResourceType = typeof(PropertyEditor), Order = 4)]
        [Editor(typeof(NCCLogicTypeRadioListEditor),
            typeof(GridPropertyEditor))]                                   // Needed for property to appear in special mode
        public bool MinMaxLogic
        {
            get => _minMaxLogic;
            set
            {
                // Unlike the logic assignment setters, this marks the editor modified even when
                // the same value is written again.
                _sectionBasePropertyEditor.IsModified = true;
                this.SetPropertyIfChanged(ref _minMaxLogic, value);
            }
        }
        [Browsable(true)]
        [Display(Name = "Dali_LogicGroup_Assignment1", Description = "Dali_LogicGroup_Assignment1", ResourceType = typeof(PropertyEditor), Order = 5)]
        [Editor(typeof(CustomComboBoxPropertyEditor),
            typeof(GridPropertyEditor))]                                  // Needed for property to appear in special mode
        public int LogicAssignment1
        {
            get => _logicAssignment1;
            set
            {
                // Returning early on an equal value skips the modified flag and the mapping
                // update. This matters because the bitmask setter writes both assignments on every
                // load.
                if (_logicAssignment1 == value)
                {
                    return;
                }

                _sectionBasePropertyEditor.IsModified = true;
                this.SetPropertyIfChanged(ref _logicAssignment1, value);
                this.RaisePropertyChanged(nameof(LogicAssignment2));  // affect standard value for Address2
                // Runs after the field is stored because the mapping decision reads both
                // assignments.
                UpdateDisableCbusToDaliMappingState();
            }
        }

        [Browsable(true)]
        [Display(Name = "Dali_LogicGroup_Assignment2", Description = "Dali_LogicGroup_Assignment2", ResourceType = typeof(PropertyEditor), Order = 6)]
        [Editor(typeof(CustomComboBoxPropertyEditor),
            typeof(GridPropertyEditor))]                                  // Needed for property to appear in special mode
        public int LogicAssignment2
        {
            get => _logicAssignment2;
            set
            {
                if (_logicAssignment2 == value)
                {
                    return;
                }

                _sectionBasePropertyEditor.IsModified = true;
                this.SetPropertyIfChanged(ref _logicAssignment2, value);
                this.RaisePropertyChanged(nameof(LogicAssignment1));  // affect standard value for Address1
                UpdateDisableCbusToDaliMappingState();
            }
        }

        [Browsable(false)]
        public int LogicAssignmentBitmask16
        {
            get
            {
                // Builds the mask from the two assignments. For example, assignments 2 and 5 set
                // bits 2 and 5, and BitmaskUtilities packs the bits into the integer.
                var bitmask16 = new BitArray(BitmaskUtilities.BITMASK16_BITCOUNT);

                // The sentinel check is required: indexing a BitArray at -1 throws.
                if (LogicAssignment1 != UNUSED_LOGIC_ASSIGNMENT)
                {
                    bitmask16[LogicAssignment1] = true;
                }

                if (LogicAssignment2 != UNUSED_LOGIC_ASSIGNMENT)
                {
                    bitmask16[LogicAssignment2] = true;
                }

                return BitmaskUtilities.ConvertToBitmask16(bitmask16);
            }
            set
            {
                // Scans bits from index 0. The first set bit becomes LogicAssignment1 and the
                // second becomes LogicAssignment2; further bits are not kept. For bits 3, 7 and 9,
                // the result is 3 and 7, and bit 9 is lost on the next read.
                var bitmask16 = BitmaskUtilities.ParseBitmask16(value);

                // set 1-2 assignments

                var found1 = false;
                var found2 = false;

                for (var logiIndex = 0; logiIndex < bitmask16.Length; logiIndex++)
                {
                    var thisAdrBit = bitmask16[logiIndex];

                    if (thisAdrBit && !found1)
                    {
                        found1 = true;
                        // Assigning through the properties runs their setters, so each real change
                        // marks the editor modified and re-evaluates the mapping state.
                        LogicAssignment1 = logiIndex;
                    }
                    else if (thisAdrBit && !found2)
                    {
                        found2 = true;
                        LogicAssignment2 = logiIndex;
                        break;
                    }
                }
                // With no bits set both assignments become unused; with a single bit only the
                // second does.
                if (!found1)
                {
                    LogicAssignment1 = UNUSED_LOGIC_ASSIGNMENT;
                }
                if (!found2)
                {
                    LogicAssignment2 = UNUSED_LOGIC_ASSIGNMENT;
                }

                // Raised unconditionally so the grid refreshes both filtered lists even when the
                // setters returned early.
                this.RaisePropertyChanged(nameof(LogicAssignment1));
                this.RaisePropertyChanged(nameof(LogicAssignment2));
            }
        }

        [Browsable(false)]
        public bool IsDaliFadeSupported
        {
            get => _isDaliFadeSupported;
            set
            {
                // Compared before storing so the dependent rows are refreshed only on an actual
                // change. IsDaliFadeSupported is not browsable and raises no notification for
                // itself.
                var shouldRefresh = _isDaliFadeSupported != value;

                _isDaliFadeSupported = value;

                // GetPropertyVisibility reads this flag for the four ramp rows, so raising their
                // change events makes the grid recompute whether they show.
                if (shouldRefresh)
                {
                    // hide unhide
                    this.RaisePropertyChanged(nameof(PrimaryControlFunction));
                    this.RaisePropertyChanged(nameof(SoftTurnOn));
                    this.RaisePropertyChanged(nameof(SoftTurnOff));
                    this.RaisePropertyChanged(nameof(SoftEndRamp));
                }
            }
        }

        [Browsable(true)]
        [Display(Name = "Dali_PrimaryControlFunction", Description = "Dali_PrimaryControlFunction", ResourceType = typeof(PropertyEditor), Order = 7)]
        [Info(typeof(PropertyEditor), "Dali_PrimaryControlFunction_Info")]
        [Editor(typeof(CustomComboBoxPropertyEditor),
            typeof(GridPropertyEditor))]                                // Needed for property to appear in special mode
        public int PrimaryControlFunction
        {
            get => _primaryControlFunction;
            set
            {
                // Captured before SetPropertyIfChanged, because afterwards the field already
                // equals value.
                var needsUpdate = _primaryControlFunction != value;

                this.SetPropertyIfChanged(ref _primaryControlFunction, value);

                if (needsUpdate)
                {
                    // Writes the backing fields directly rather than the ramp setters, so
                    // UpdatePrimaryControlFunctionSelection does not run mid-update. For example,
                    // PUSH_BUTTON gives instant/instant/2.0 s. A value outside the enum leaves the
                    // ramps unchanged.
                    switch (value)
                    {
                        case (int)PrimaryControlFunctionOptions.PUSH_BUTTON:
                            _softTurnOn = (int)SoftRampTimeOptions._instant;
                            _softTurnOff = (int)SoftRampTimeOptions._instant;
                            _softEndRamp = (int)SoftRampTimeOptions._20;
                            break;
                        case (int)PrimaryControlFunctionOptions.SCENE_CONTROL:
                            _softTurnOn = (int)SoftRampTimeOptions._07;
                            _softTurnOff = (int)SoftRampTimeOptions._07;
                            _softEndRamp = (int)SoftRampTimeOptions._07;
                            break;
                        case (int)PrimaryControlFunctionOptions.CUSTOM:
                            // default behavior

                            _softTurnOn = (int)SoftRampTimeOptions._07;
                            _softTurnOff = (int)SoftRampTimeOptions._07;
                            _softEndRamp = (int)SoftRampTimeOptions._20;
                            break;
                    }

                    // Notifies after all three fields are set so the grid shows the preset's times
                    // together.
                    this.RaisePropertyChanged(nameof(SoftTurnOn));
                    this.RaisePropertyChanged(nameof(SoftTurnOff));
                    this.RaisePropertyChanged(nameof(SoftEndRamp));

                    _sectionBasePropertyEditor.IsModified = true;
                }
            }
        }

        [Browsable(true)]
        [Display(Name = "Dali_PrimaryControlFunction_SoftTurnOn", Description = "Dali_PrimaryControlFunction_SoftTurnOn", ResourceType = typeof(PropertyEditor), Order = 8)]
        [Editor(typeof(CustomComboBoxPropertyEditor),
            typeof(GridPropertyEditor))]                                // Needed for property to appear in special mode
        public int SoftTurnOn
        {
            get => _softTurnOn;
            set
            {
                // Captured before the set so the preset is re-derived and the editor marked only
                // on a real change.
                var needsUpdate = _softTurnOn != value;

                this.SetPropertyIfChanged(ref _softTurnOn, value);

                if (needsUpdate)
                {
                    // Re-derives the preset from all three times. With PUSH_BUTTON active
                    // (instant/instant/2.0 s), choosing 0.7 s here gives 0.7/instant/2.0, so the
                    // selection becomes CUSTOM.
                    UpdatePrimaryControlFunctionSelection();

                    _sectionBasePropertyEditor.IsModified = true;
                }
            }
        }

        [Browsable(true)]
        [Display(Name = "Dali_PrimaryControlFunction_SoftTurnOff", Description = "Dali_PrimaryControlFunction_SoftTurnOff", ResourceType = typeof(PropertyEditor), Order = 9)]
        [Editor(typeof(CustomComboBoxPropertyEditor),
            typeof(GridPropertyEditor))]                                // Needed for property to appear in special mode
        public int SoftTurnOff
        {
            get => _softTurnOff;
            set
            {
                var needsUpdate = _softTurnOff != value;

                this.SetPropertyIfChanged(ref _softTurnOff, value);

                if (needsUpdate)
                {
                    // Same re-derivation as SoftTurnOn; SoftTurnOff is the first element of the
                    // tuple matched there.
                    UpdatePrimaryControlFunctionSelection();

                    _sectionBasePropertyEditor.IsModified = true;
                }
            }
        }

        [Browsable(true)]
        [Display(Name = "Dali_PrimaryControlFunction_SoftEndRamp", Description = "Dali_PrimaryControlFunction_SoftEndRamp", ResourceType = typeof(PropertyEditor), Order = 10)]
        [Editor(typeof(CustomComboBoxPropertyEditor),
            typeof(GridPropertyEditor))]                                // Needed for property to appear in special mode
        public int SoftEndRamp
        {
            get => _softEndRamp;
            set
            {
                var needsUpdate = _softEndRamp != value;

                this.SetPropertyIfChanged(ref _softEndRamp, value);

                if (needsUpdate)
                {
                    // Changing only the end ramp can move between presets. Scene control
                    // (0.7/0.7/0.7) with the end ramp changed to 2.8 s turns into CUSTOM.
                    UpdatePrimaryControlFunctionSelection();

                    _sectionBasePropertyEditor.IsModified = true;
                }
            }
        }


        /// <summary>
        /// Returns an empty string, which is what the grid shows for the collapsed node as its
        /// value text.
        /// </summary>
        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Adds no read-only rules of its own; all rows follow the base class.
        /// </summary>
        public override bool GetPropertyReadOnly(string propertyname)
        {
            return base.GetPropertyReadOnly(propertyname);
        }

        /// <summary>
        /// The logic rows depend on the constructor flag and the ramp rows on IsDaliFadeSupported.
        /// That is why the IsDaliFadeSupported setter raises change events for the ramp rows.
        /// </summary>
        public override bool GetPropertyVisibility(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(MinMaxLogic):
                case nameof(LogicAssignment1):
                case nameof(LogicAssignment2):
                    return _isLogicSectionVisible;
                case nameof(PrimaryControlFunction):
                case nameof(SoftTurnOff):
                case nameof(SoftTurnOn):
                case nameof(SoftEndRamp):
                    return IsDaliFadeSupported;
                default: // base implementation
                    return base.GetPropertyVisibility(propertyname);
            }
        }

        /// <summary>
        /// All seven rows pick from a fixed list rather than free input.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(MinMaxLogic):
                case nameof(LogicAssignment1):
                case nameof(LogicAssignment2):
                case nameof(PrimaryControlFunction):
                case nameof(SoftTurnOff):
                case nameof(SoftTurnOn):
                case nameof(SoftEndRamp):
                    return true;
                default: // base implementation
                    return base.GetPropertyHasStandardValues(propertyname);
            }
        }

        /// <summary>
        /// Returns the lists built in the constructor. The two assignment lists are filtered
        /// against each other each time the grid asks for them.
        /// </summary>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(MinMaxLogic):
                    return _minMaxLogicItems;
                case nameof(LogicAssignment1):
                    // Omits the group held by the other assignment but always keeps the unused
                    // entry, so both cannot name the same group. With LogicAssignment2 at 4,
                    // "group 5" is missing here. Where is lazy, so the current value is read when
                    // the grid enumerates.
                    return _logicAssignmentItems.Where(x => x.SelectedValue == UNUSED_LOGIC_ASSIGNMENT || x.SelectedValue != LogicAssignment2);
                case nameof(LogicAssignment2):
                    return _logicAssignmentItems.Where(x => x.SelectedValue == UNUSED_LOGIC_ASSIGNMENT || x.SelectedValue != LogicAssignment1);
                case nameof(PrimaryControlFunction):
                    return _primaryControlFunctionItems;
                case nameof(SoftTurnOff):
                case nameof(SoftTurnOn):
                case nameof(SoftEndRamp):
                    return _softRampItems;
                default: // base implementation
                    return base.GetStandardValuesForProperty(propertyname);
            }
        }


        /// <summary>
        /// Maps the triple (off, on, end ramp) to a preset. For example, instant/instant/2.0 s
        /// gives PUSH_BUTTON, 0.7/0.7/0.7 s gives SCENE_CONTROL, and anything else gives CUSTOM.
        /// </summary>
        private void UpdatePrimaryControlFunctionSelection()
        {
            var newSelection = (SoftTurnOff, SoftTurnOn, SoftEndRamp) switch
            {
                ((int)SoftRampTimeOptions._instant, (int)SoftRampTimeOptions._instant, (int)SoftRampTimeOptions._20) => PrimaryControlFunctionOptions.PUSH_BUTTON,
                ((int)SoftRampTimeOptions._07, (int)SoftRampTimeOptions._07, (int)SoftRampTimeOptions._07) => PrimaryControlFunctionOptions.SCENE_CONTROL,
                _ => PrimaryControlFunctionOptions.CUSTOM,
            };

            // Sets the field directly so the PrimaryControlFunction setter does not overwrite the
            // ramp times just chosen. The callers mark the editor modified.
            _primaryControlFunction = (int)newSelection;
            this.RaisePropertyChanged(nameof(PrimaryControlFunction));
        }

        /// <summary>
        /// When either assignment is used, membership is forced on (the existing comment notes this
        /// disables the C-Bus command group map) and its toggle is locked. When both are unused,
        /// membership is undone only if this method set it.
        /// </summary>
        protected void UpdateDisableCbusToDaliMappingState()
        {
            var shouldDisableMapping = LogicAssignment1 != UNUSED_LOGIC_ASSIGNMENT || LogicAssignment2 != UNUSED_LOGIC_ASSIGNMENT;

            if (shouldDisableMapping)
            {
                // If membership is already on, nothing is stored, so a later clear leaves that
                // membership as it was.
                if (!_sectionObservableApplicationGroup.IsMember)
                {
                    // store current value for restore
                    _restoreDisableDaliCbusMappingToFalse = true;

                    // disable CBusCommands group map
                    _sectionObservableApplicationGroup.IsMember = true;
                }
            }
            else
            {
                if (_restoreDisableDaliCbusMappingToFalse == true)
                {
                    // restore stored value
                    _sectionObservableApplicationGroup.IsMember = false;
                    _restoreDisableDaliCbusMappingToFalse = null;
                }
            }

            // The toggle is editable only when both assignments are unused.
            _sectionObservableApplicationGroup.IsMemberIsEnabled = !shouldDisableMapping;
        }


        /// <summary>
        /// Ramp times are written as the enum ordinals 0 to 7, and they are written even when
        /// IsDaliFadeSupported is false. SoftTurnOff maps to FadeInstantOff, SoftTurnOn to
        /// FadeInstantMax, and SoftEndRamp to FadeInstantLvl.
        /// </summary>
        public static void SerialiseToDaliLineObjectProperties(ObjectPropertiesSectionAdvanced objSectionAdvanced, DaliLineObjectPropertyResponse objProp)
        {
            // logic
            objProp.MinLogic = objSectionAdvanced.MinMaxLogic;
            objProp.LogicAssignmentBitmask16 = objSectionAdvanced.LogicAssignmentBitmask16;

            // primary control function
            objProp.FadeInstantOff = objSectionAdvanced.SoftTurnOff;
            objProp.FadeInstantMax = objSectionAdvanced.SoftTurnOn;
            objProp.FadeInstantLvl = objSectionAdvanced.SoftEndRamp;
        }

        public static void InitialiseToObjectPropertiesSection(DaliLineObjectPropertyResponse objProp,
                                                               ObjectPropertiesSectionAdvanced objSectionAdvanced,
                                                               ConfigVersion config)
        {
            // A missing MinLogic defaults to true, which is the MIN entry. This setter always
            // marks the editor modified, so loading does too.
            objSectionAdvanced.MinMaxLogic = objProp.MinLogic ?? true;
            // Goes through the bitmask setter, which splits the mask into the two assignments and
            // updates the mapping state.
            objSectionAdvanced.LogicAssignmentBitmask16 = objProp.LogicAssignmentBitmask16; // logic assignment 1-2

            // Set before the ramp times so their visibility is settled when they are loaded.
            objSectionAdvanced.IsDaliFadeSupported = config >= DALI_FADE_MIN_VERSION;
            // Each ramp setter re-derives the preset from the current three values. The
            // intermediate results mix old and new times, but after SoftEndRamp the preset matches
            // the loaded combination.
            objSectionAdvanced.SoftTurnOff = objProp.FadeInstantOff;
            objSectionAdvanced.SoftTurnOn = objProp.FadeInstantMax;
            objSectionAdvanced.SoftEndRamp = objProp.FadeInstantLvl;
        }


        // DALI portion

        public enum PrimaryControlFunctionOptions
        {
            /// <summary>
            /// Used as ints in the item lists and in the switch statements, with the default
            /// ordinals 0, 1 and 2.
            /// </summary>
            PUSH_BUTTON,

            SCENE_CONTROL,

            CUSTOM
        }

        /// <summary>
        /// The ordinals 0 to 7 are the values stored and serialised. The constructor's labels give
        /// their times, for example _07 is labelled "0.7 s".
        /// </summary>
        public enum SoftRampTimeOptions
        {
            _instant,
            _07,
            _10,
            _14,
            _20,
            _28,
            _40,
            _57
        }
    }
}
