/*
 * Holds the logic settings of one dimmer channel. It reads the channel's four logic group
 * associations and its logic function from the parent's pp attributes, and writes them back in the
 * same string form. The parent object, cast to ILogicGroupDeviceSupport, supplies the list of
 * logic functions and the four logic groups whose selected addresses drive the enable flags. The
 * constructor builds the per-channel attribute keys and loads the functions, so both are ready
 * before any InitialiseFromAttributes call. UpdateUIProperties then raises change notifications
 * after a load or a cancel.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using ReactiveUI;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.Services;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Text.RegularExpressions;

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DimmerChannelLogic : BaseChannelLogic
    {
        /// <summary>
        /// The display name is one-based while the attribute keys built later use the zero-based
        /// channelIndex. For example, channelIndex 0 gives the name "Channel 1 - Kitchen" but the
        /// key "Ch0LogicAssignments".
        /// </summary>
        public DimmerChannelLogic(IPropertyEditorObject dimmerbase, int channelIn, IObservable<string> channelNameObservable, ISchedulerService schsvc = default) : base(dimmerbase, channelIn, true)
        {
            // Every new channel name pushed by the observable rebuilds Name on the scheduler's
            // dispatcher.
            this.name = channelNameObservable
              .Select(term => $"{PropertyEditor.Channel} {this.ChannelNumber} - {term}")
              .ToProperty(this, nameof(this.Name), false, schsvc.Dispatcher);

            // InitializeLogicAttributes and the enable getters dereference this field, so the
            // parent must implement ILogicGroupDeviceSupport.
            this.logicGroupDeviceSupport = dimmerbase as ILogicGroupDeviceSupport;

            this.InitializeLogicAttributes();

        }

        private string attributeLogicGroupAssignments = string.Empty;
        private string attributeLogicFunction = string.Empty;
        private ILogicGroupDeviceSupport logicGroupDeviceSupport;
        private readonly ObservableAsPropertyHelper<string> name;
        /// <summary>
        /// Only keys in this list are passed on to the base class. The parsing below reads the
        /// unfiltered dictionary instead.
        /// </summary>
        private List<string> logicSectionPpAttributesName = new List<string>();

        [Browsable(false)]
        public int ChannelNumber => this.channelIndex + 1;

        [Browsable(false)]
        public string Name => this.name.Value;

        [Browsable(false)]
        public bool IsLogicGA13Enabled
        {
            get
            {
                return this.logicGroupDeviceSupport.LogicGroup1.Group.SelectedGroupAddress != 255;
            }
        }
        [Browsable(false)]
        public bool IsLogicGA14Enabled
        {
            get
            {
                return this.logicGroupDeviceSupport.LogicGroup2.Group.SelectedGroupAddress != 255;
            }
        }
        [Browsable(false)]
        public bool IsLogicGA15Enabled
        {
            get
            {
                return this.logicGroupDeviceSupport.LogicGroup3.Group.SelectedGroupAddress != 255;
            }
        }
        [Browsable(false)]
        public bool IsLogicGA16Enabled
        {
            get
            {
                return this.logicGroupDeviceSupport.LogicGroup4.Group.SelectedGroupAddress != 255;
            }
        }

        protected override void InitializeLogicAttributes()
        {
            attributeLogicGroupAssignments = $"Ch{channelIndex}LogicAssignments";
            attributeLogicFunction = $"Ch{channelIndex}LogicType";
            // AddRange appends, so calling this method a second time would list each logic
            // function twice.
            LogicFunctionsCollection.AddRange(logicGroupDeviceSupport.GetLogicFunctions());

        }

        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            var dbAttributes = base.GetOidEntryFromDbAttribute(attributes);

            var ppAttributes = new Dictionary<string, string>(ppattributes.Where(d => this.logicSectionPpAttributesName.Contains(d.Key)));
            
            base.InitialiseFromAttributes(dbAttributes, ppAttributes, customattributes, daliattributes, isInitializing, isCancel);
            // The flags are set only after the base load and are cleared in the finally block,
            // even if parsing throws.
            this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;
            try
            {
                if (ppattributes != null)
                {
                    // A missing key leaves the four associations at their current values.
                    if (ppattributes.ContainsKey(attributeLogicGroupAssignments))
                    {
                        var tempstr = DataHelper.GetStringWithoutSpace(ppattributes[attributeLogicGroupAssignments]);
                        // Character positions 0 to 3 map in order to GA13, GA14, GA15 and GA16.
                        // Only '1' gives true, and characters past index 3 are ignored. A shorter
                        // string, such as "10", sets GA13 true and GA14 false and leaves GA15 and
                        // GA16 unchanged.
                        for (int i = 0; i < tempstr.Length; i++)
                        {
                            switch (i)
                            {
                                case 0:
                                    LogicGA13Association = tempstr[i] == '1';
                                    break;
                                case 1:
                                    LogicGA14Association = tempstr[i] == '1';
                                    break;
                                case 2:
                                    LogicGA15Association = tempstr[i] == '1';
                                    break;
                                case 3:
                                    LogicGA16Association = tempstr[i] == '1';
                                    break;
                            }
                        }
                    }

                    if (ppattributes.ContainsKey(attributeLogicFunction))
                    {
                        // Only the first character of the value, once spaces are removed, is
                        // passed to ConvertToInteger with argument 2. For example, a stored "1 0
                        // 0" is read as "1".
                        var indexOfLogicFunction = DataHelper.ConvertToInteger(String.Concat(DataHelper.GetStringWithoutSpace(ppattributes[attributeLogicFunction]).Where((x, index) => index == 0)), 2);
                        LogicFunction = indexOfLogicFunction;

                    }
                }
            }
            finally
            {
                this.IsInitialising = false;
                this.IsCancel = false;
            }
        }
        /// <summary>
        /// Serialises all attributes.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        /// <param name="ppattributes">The ppattributes.</param>
        /// <param name="customattributes">The customattributes.</param>
        /// <param name="daliattributes">The daliAttributes.</param>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

            // The base may return null dictionaries, so they are replaced here before keys are
            // written.
            if (attributes == null)
                attributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();

            if (ppattributes == null)
                ppattributes = new Dictionary<string, string>();
            
            var logicGA13Association = DataHelper.ConvertToBinary(this.LogicGA13Association);
            var logiGA14Association = DataHelper.ConvertToBinary(this.LogicGA14Association);
            var logiGA15Association = DataHelper.ConvertToBinary(this.LogicGA15Association);
            var logiGA16Association = DataHelper.ConvertToBinary(this.LogicGA16Association);
            // The flags are joined in GA13 to GA16 order, which is the same positional order the
            // loader reads back.
            var concatinatedBinary = logicGA13Association + logiGA14Association + logiGA15Association + logiGA16Association;
            // PadRight adds zeros on the right up to three characters, so a result of "1" becomes
            // "100". Longer results are kept whole.
            var logicFunctionBinary = DataHelper.ConvertToBinary(this.LogicFunction).PadRight(3, '0');
            // Unlike the dimmer level keys, these two keys are always written, whether or not they
            // were present when the channel was loaded.
            ppattributes[attributeLogicGroupAssignments] = DataHelper.GetSpaceSeperatedString(concatinatedBinary);
            ppattributes[attributeLogicFunction] = DataHelper.GetSpaceSeperatedString(logicFunctionBinary);

        }

        internal void UpdateUIProperties(bool isInitializing, bool isCancel)
        {
            // After a load, the value properties are re-announced so bound controls show the
            // parsed state.
            if (isInitializing)
            {
                this.RaisePropertyChanged(nameof(this.LogicGA13Association));
                this.RaisePropertyChanged(nameof(this.LogicGA14Association));
                this.RaisePropertyChanged(nameof(this.LogicGA15Association));
                this.RaisePropertyChanged(nameof(this.LogicGA16Association));
                this.RaisePropertyChanged(nameof(this.LogicFunction));
            }

            // After a cancel, the enable flags are re-announced, since the logic groups they
            // depend on may have changed. Both blocks run when both arguments are true.
            if (isCancel)

            {
                this.RaisePropertyChanged(nameof(this.IsLogicGA13Enabled));
                this.RaisePropertyChanged(nameof(this.IsLogicGA14Enabled));
                this.RaisePropertyChanged(nameof(this.IsLogicGA15Enabled));
                this.RaisePropertyChanged(nameof(this.IsLogicGA16Enabled));
                this.RaisePropertyChanged(nameof(this.IsLogicFunctionEnabled));

            }
        }
    }
}
