/*
 * Holds the remote on/off settings of one dimmer channel. It reads two per-channel pp attribute
 * flags into RemoteOn and RemoteOff and writes them back when saving. The constructor builds the
 * channel's display name and attribute keys, and both load and save depend on those keys. Saving
 * only rewrites keys that were present in the attributes originally loaded.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using ReactiveUI;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.PropertyEditor.CGate;
    using IxneNor.CBus.Services;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reactive.Linq;

    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class DimmerChannelRemote : BaseChannelRemote
    {
        public DimmerChannelRemote(IPropertyEditorObject dimmerbase, int channelNo, IObservable<string> channelNameObservable, ISchedulerService schsvc = default) : base(dimmerbase, channelNo, true)
        {

            // The display name adds one to channelNumber, but the keys in
            // InitializeRemoteOnOffAttributes use it unchanged. For example, channelNumber 2 shows
            // "Channel 3 - Hall" but reads "Ch2IncludeChannelInRemoteOn".
            this.channelName = channelNameObservable
         .Select(term => $"{PropertyEditor.Channel} {this.channelNumber + 1} - {term}")
         .ToProperty(this, nameof(this.ChannelName), false, schsvc.Dispatcher);

            this.InitializeRemoteOnOffAttributes();
        }

        private readonly ObservableAsPropertyHelper<string> channelName;

        private string chIncludeChannelInRemoteOn = string.Empty;
        private string chIncludeChannelInRemoteOff = string.Empty;

        private List<string> remoteSectionPpAttributesName = new List<string>();

        [Browsable(false)]
        public string ChannelName => this.channelName.Value;

        /// <summary>
        /// Mirrors RemoteOn directly, and the Off getter below mirrors RemoteOff.
        /// </summary>
        [Browsable(false)]
        public bool IsRemoteOnnabled
        {
            get
            {
                return this.RemoteOn;
            }
        }

        [Browsable(false)]
        public bool IsRemoteOffnabled
        {
            get
            {
                return this.RemoteOff;
            }
        }

        protected override void InitializeRemoteOnOffAttributes()
        {
            chIncludeChannelInRemoteOn = $"Ch{channelNumber}IncludeChannelInRemoteOn";
            chIncludeChannelInRemoteOff = $"Ch{channelNumber}IncludeChannelInRemoteOff";
            // These two keys are the only ones the base class receives from the pp attributes
            // during a load.
            remoteSectionPpAttributesName.AddRange(new string[] { chIncludeChannelInRemoteOn, chIncludeChannelInRemoteOff });
        }

        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            var dbAttributes = base.GetOidEntryFromDbAttribute(attributes);

            var ppAttributes = new Dictionary<string, string>(ppattributes.Where(d => this.remoteSectionPpAttributesName.Contains(d.Key)));

            base.InitialiseFromAttributes(dbAttributes, ppAttributes, customattributes, daliattributes, isInitializing, isCancel);
            this.IsInitialising = isInitializing;
            this.IsCancel = isCancel;
            try
            {
                // A missing key loads as false rather than keeping the previous value, so each
                // load fully resets both flags.
                this.RemoteOn = ppattributes.ContainsKey(chIncludeChannelInRemoteOn) && PPValue.ConvertPPValueToBool(ppattributes[chIncludeChannelInRemoteOn]);
                this.RemoteOff = ppattributes.ContainsKey(chIncludeChannelInRemoteOff) && PPValue.ConvertPPValueToBool(ppattributes[chIncludeChannelInRemoteOff]);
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
        /// <param name="dbattributes">The attributes.</param>
        /// <param name="ppattributes">The ppattributes.</param>
        /// <param name="customattributes">The customattributes.</param>
        /// <param name="daliattributes">The daliAttributes.</param>
        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);
            // Null results from the base are replaced so the caller always gets dictionaries.
            if (dbattributes == null)
                dbattributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();

            if (ppattributes == null)
                ppattributes = new Dictionary<string, string>();

            // InitialPpAttributes decides what is written. A key absent when the channel was
            // loaded is never added, so a device without these keys gets no remote entries.
            if (ppattributes != null && this.InitialPpAttributes != null)
            {
                if (this.InitialPpAttributes.ContainsKey(chIncludeChannelInRemoteOn))
                {
                    ppattributes[chIncludeChannelInRemoteOn] = PPValue.ConvertToPPValue<bool>(this.RemoteOn, false, true);
                }
                if (this.InitialPpAttributes.ContainsKey(chIncludeChannelInRemoteOff))
                {
                    ppattributes[chIncludeChannelInRemoteOff] = PPValue.ConvertToPPValue<bool>(this.RemoteOff, false, true);
                }
            }
        }
    }
}
