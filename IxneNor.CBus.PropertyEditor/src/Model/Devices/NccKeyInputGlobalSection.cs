/*
 * Holds the device-wide settings shown in the global category of the property grid for a key input
 * device: an editable status request interval plus three read-only summary view models for scenes,
 * sequences and key assignments. The constructor builds those summaries from the observables and
 * caches it is handed. Loading runs through InitialiseFromAttributes, which passes only the listed
 * global attribute names to the base class and then reads the interval. Saving writes the interval
 * back as whole seconds. The stepper limits come from the ITimerStepperControlOptions methods, and
 * every change is reported to the parent device.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData;
using DynamicData.Binding;
using FluentValidation;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using ActiproPropertyEditor = ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// Also acts as the options source for timer steppers, answering limit queries by property
    /// name.
    /// </summary>
    public class NccKeyInputGlobalSection : BasePropertyEditorObject, ITimerStepperControlOptions
    {
        #region Fields

        private readonly ValidatableDevice parentDevice;

        private readonly ObservableSceneSummaryVm scenesVm;
        private readonly ObservableSequenceSummaryVM observableSequenceSummary;

        private readonly ObservableKeyAssignmentSummaryVM observableKeyAssignmentSummary;

        private readonly NccKeyInputSequencesDataSource _sequencesDataSource;

        private readonly List<string> globalSectionPpAttributesName;

        #endregion

        #region Ctor
        public NccKeyInputGlobalSection(ValidatableDevice parentObject, IObservable<ObservableSceneLabels> observableSceneLabels, 
            NccKeyInputSequencesDataSource sequencesDataSource,
            IObservable<Network> networkObservable, 
            IObservable<IChangeSet<CbusObservableApplication>> applicationsChangeSet,
            SourceCache<NccKeyInputProfile, int> profileCache,
            ReadOnlyObservableCollection<NccKeyInputWidgetKeySection>[] arrayKeySectionCollection)
        {
            parentDevice = parentObject;
            _sequencesDataSource = sequencesDataSource;
            // Only these keys of the incoming attribute dictionary reach the base class; a new
            // global attribute must be named here to be passed on.
            globalSectionPpAttributesName = new List<string> {"StatusRequestInterval", "IdleTimeout"};
            scenesVm = new ObservableSceneSummaryVm(parentDevice, observableSceneLabels);
            observableSequenceSummary = new ObservableSequenceSummaryVM(parentDevice, _sequencesDataSource, networkObservable, applicationsChangeSet);
            // Passes this section to the sequence summary so its modifications are tied to this
            // object.
            observableSequenceSummary.BindIsModifiedTo(this);
            observableKeyAssignmentSummary = new ObservableKeyAssignmentSummaryVM(profileCache, arrayKeySectionCollection);
        }

        #endregion

        #region c2cdr2

        [Browsable(true)]
        [Display(Name = "Global_UnitParameters_StatusReport", Description = "Global_UnitParameters_StatusReport", GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        [Info(typeof(Language.PropertyEditor), "UnitParameters_StatusRequestIntervalDesc")]
        [Editor(typeof(TimeStepperUnitParameterPropertyEditor), typeof(ActiproPropertyEditor))]
        public TimeSpan StatusRequestInterval
        {
            get => statusRequestInterval;
            set => this.SetPropertyIfChanged(ref statusRequestInterval, value);
        }

        [Browsable(true)]
        [Display(Name = "Global_DeviceScenes", Description = "Global_DeviceScenes", GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        [Editor(typeof(KeyInputDeviceManagerPropertyEditor), typeof(ActiproPropertyEditor))]
        public ObservableSceneSummaryVm Scenes => scenesVm;

        [Browsable(true)]
        [Display(Name = "Global_DeviceSequences", Description = "Global_DeviceSequences", GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        [Editor(typeof(NccKeyInputSequenceSummaryEditor), typeof(ActiproPropertyEditor))]
        public ObservableSequenceSummaryVM UsedSequences => observableSequenceSummary;

        [Browsable(true)]
        [Display(Name = "Global_DeviceKeyAssignments", Description = "Global_DeviceKeyAssignments", GroupName = "CategoryGlobal", ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        [Editor(typeof(KeyInputDeviceKeyAssignmentPropertyEditor), typeof(ActiproPropertyEditor))]
        public ObservableKeyAssignmentSummaryVM KeyAssignments => observableKeyAssignmentSummary;

        #endregion

        #region ITimerStepperControlOptions

        /// <summary>
        /// Lowest value the stepper allows for StatusRequestInterval, which is one second.
        /// </summary>
        private TimeSpan statusRequestIntervalLimitLower = new TimeSpan(0, 0, 1);
        /// <summary>
        /// Default of three seconds, kept until the loaded attributes contain
        /// StatusRequestInterval.
        /// </summary>
        private TimeSpan statusRequestInterval = new TimeSpan(0, 0, 3);
        /// <summary>
        /// No option has an upper bound: the switch has only a default branch, so null comes back
        /// for every name.
        /// </summary>
        TimeSpan? ITimerStepperControlOptions.Maximum(string timerStepperOptionName)
        {
            TimeSpan? result;
            // ReSharper disable once AssignNullToNotNullAttribute
            string optionName = timerStepperOptionName;
            switch (optionName)
            {
                
                default:
                    result = null;
                    break;
            }

            return result;
        }

        TimeSpan? ITimerStepperControlOptions.Minimum(string timerStepperOptionName)
        {
            TimeSpan? result;
            // ReSharper disable once AssignNullToNotNullAttribute
            switch (timerStepperOptionName)
            {
                // Only StatusRequestInterval gets a lower bound; any other name, including a
                // misspelt one, yields null, meaning no limit.
                case "StatusRequestInterval":
                    result = statusRequestIntervalLimitLower;
                    break;
                default:
                    result = null;
                    break;

            }

            return result;
        }

        #endregion

        private int deviceKey = 1;

        #region Overrides of BasePropertyEditorObject

        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            var dbAttributes = GetOidEntryFromDbAttribute(attributes);

            // Filters by key so the base class sees the global names only; an input holding
            // StatusRequestInterval and an unrelated key passes on just the first.
            var ppSectionAttributes = new Dictionary<string, string>(ppattributes.Where(d => globalSectionPpAttributesName.Contains(d.Key)));
            
            base.InitialiseFromAttributes(dbAttributes, ppSectionAttributes, customattributes, daliattributes, isInitializing, isCancel);

            // The flags are set after the base call and stay set while the properties below are
            // assigned.
            IsInitialising = isInitializing;
            IsCancel = isCancel;

            try
            {
                if (ppattributes != null)
                {
                    if (ppattributes.ContainsKey("StatusRequestInterval"))
                    {
                        // The stored text is read with radix argument 16 and taken as seconds,
                        // matching the hexadecimal write in SerialiseAllAttributes.
                        var iSRI = DataHelper.ConvertToInteger(ppattributes["StatusRequestInterval"], 16);
                        StatusRequestInterval = TimeSpan.FromSeconds(iSRI);
                    }
                }
            }
            finally
            {
                // Runs even if the conversion throws, so the section never stays flagged as
                // initialising.
                IsInitialising = false;
                IsCancel = false;
            }
        }

        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);
            // TotalSeconds is cast to int, so fractions are dropped: 2.7 seconds is saved as 2.
            ppattributes["StatusRequestInterval"] = DataHelper.ConvertToHexaDecimal((int)StatusRequestInterval.TotalSeconds);
        }

        #endregion

        #region Overrides of BasePropertyEditorObject

        /// <summary>
        /// Modification is reported as an IsModified change on the owning device, not on this
        /// section.
        /// </summary>
        protected override void SetIsModified()
        {
            parentDevice.RaisePropertyChanged("IsModified");
        }

        #endregion
    }
}
