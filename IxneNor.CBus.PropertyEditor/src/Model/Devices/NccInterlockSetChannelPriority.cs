/*
 * Represents one priority slot of an interlock set: its priority, the set's mask, the channel
 * chosen for it and the channels it may offer. The owning NccInterlockSet supplies candidate
 * channels through UpdateAvailableChannels and then calls InitialiseUsingInterlockMask. That call
 * rebuilds the selectable list and restores the channel at this slot's priority. Choosing a
 * channel through SelectedChannel reports the old and new channel numbers to the owner, which
 * updates the shared channels and the mask. Removing the slot is likewise passed to the owner.
 */
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Services;
using Splat;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;

public class NccInterlockSetChannelPriority : BasePropertyEditorObject, IChannelInterlockRemoveSupport, System.IDisposable
{
    private bool _disposedValue;

    /// <summary>
    /// Items bound to this slot's channel picker, rebuilt by InitialiseUsingInterlockMask.
    /// </summary>
    private IObservableCollection<KeyValueSelectionPairWithBooleanCheck> availablechannelsbindable = new ObservableCollectionExtended<KeyValueSelectionPairWithBooleanCheck>();

    private ISchedulerService schedulerservice;

    private NccInterlockSet parent;

    private int channelinterlockpriority;

    /// <summary>
    /// The whole channel cache, used to flag group address clashes across all channels, not only
    /// the candidates.
    /// </summary>
    private IObservableCache<NCCRELDNChannel, int> channelscache;

    private int channelindexselected;

    private KeyValueSelectionPairWithBooleanCheck selectedchannel;

    private int selectedturnonthreshold;

    private int selectedgroupaddress;

    private string selectedgroupname;

    private int channelinterlockmask;

    /// <summary>
    /// Candidates set by UpdateAvailableChannels; this is null until then, so
    /// InitialiseUsingInterlockMask needs that call first.
    /// </summary>
    private IEnumerable<NCCRELDNChannel> interlocksetlinkedchannels;

    private bool isenabled;

    /// <summary>
    /// The priority is stored without raising a change. The slot starts with no channel and
    /// disabled until the owner's UpdatePrioritySelectionEnable runs.
    /// </summary>
    public NccInterlockSetChannelPriority(NccInterlockSet parent, IObservableCache<NCCRELDNChannel, int> channelsCache, int channelInterlockPriority, ISchedulerService schsvc)
    {
        this.schedulerservice = schsvc ?? Locator.Current.GetService<ISchedulerService>();

        this.parent = parent;

        this.channelinterlockpriority = channelInterlockPriority;

        this.channelscache = channelsCache;

        this.DisplayName = string.Empty;
    }

    [Browsable(false)]
    public int ChannelInterlockPriority
    {
        get { return this.channelinterlockpriority; }
        set
        {
            this.SetPropertyIfChanged(ref this.channelinterlockpriority, value);
        }
    }

    [Browsable(false)]
    public int ChannelInterlockMask
    {
        get { return this.channelinterlockmask; }
        set
        {
            this.SetPropertyIfChanged(ref this.channelinterlockmask, value);
        }
    }

    [Browsable(false)]
    public int ChannelIndexSelected
    {
        get { return this.channelindexselected; }
        set
        {
            this.SetPropertyIfChanged(ref this.channelindexselected, value);
        }
    }

    [Browsable(false)]
    public KeyValueSelectionPairWithBooleanCheck SelectedChannel
    {
        get { return this.selectedchannel; }
        // Once a channel is chosen it cannot be cleared, because a null assignment is ignored. The
        // old channel number, or -1 when there is none, is captured before the store. The owner is
        // told of every assignment, including an unchanged one, which it ignores.
        set
        {
            if (this.selectedchannel != null && value == null)
            {
                return;
            }
                
            var oldvalue = this.selectedchannel?.SelectedValue ?? -1;

            this.SetPropertyIfChanged(ref this.selectedchannel, value);

            this.parent?.ChangeChannelSelection(this, oldvalue, this.selectedchannel?.SelectedValue ?? -1);
        }
    }

    [Browsable(false)]
    public int SelectedTurnOnThreshold
    {
        get { return this.selectedturnonthreshold; }
        set
        {
            this.SetPropertyIfChanged(ref this.selectedturnonthreshold, value);
        }
    }

    [Browsable(false)]
    public int SelectedGroupAddress
    {
        get { return this.selectedgroupaddress; }
        set
        {
            this.SetPropertyIfChanged(ref this.selectedgroupaddress, value);
        }
    }

    [Browsable(false)]
    public string SelectedGroupName
    {
        get { return this.selectedgroupname; }
        set
        {
            this.SetPropertyIfChanged(ref this.selectedgroupname, value);
        }
    }

    [Browsable(false)]
    public bool IsEnabled
    {
        get { return this.isenabled; }
        set
        {
            this.SetPropertyIfChanged(ref this.isenabled, value);
        }
    }

    [Browsable(false)]
    public IObservableCollection<KeyValueSelectionPairWithBooleanCheck> AvailableChannelsBindable => this.availablechannelsbindable;

    /// <summary>
    /// Keeps candidates that are unassigned or already in this mask at this slot's priority. Each
    /// is shown as "(group address)name", with "&lt;Unused&gt;" for address 255. A candidate is
    /// checked when another channel shares its application and group address, except address 255.
    /// If no candidate matches, the previous list is kept.
    /// </summary>
    public void InitialiseUsingInterlockMask(int interlockMask)
    {
        // Update My Mask
        this.ChannelInterlockMask = interlockMask;

        if (this.interlocksetlinkedchannels.Any(x => x.InterlockMask == 0 || (x.InterlockMask == interlockMask && x.ChannelInterlockPriority == this.ChannelInterlockPriority)))
        {
            // Update Avaiable Channels
            var source = this.interlocksetlinkedchannels.Where(x => x.InterlockMask == 0 || (x.InterlockMask == interlockMask && x.ChannelInterlockPriority == this.ChannelInterlockPriority));
            var avaialbechannelsCollection = source.Select(x =>
            {
                var pair = new KeyValueSelectionPairWithBooleanCheck { SelectedValue = x.ChannelNumber, DisplayValue = $"({(x.Group.SelectedGroupAddress != 255 ? x.Group.SelectedGroupAddress : "<Unused>")}){x.ChannelName}" };
                pair.IsChecked = this.channelscache.Items.Any(n => n.ChannelNumber != x.ChannelNumber && n.Group != null && x.Group != null && x.Group.SelectedGroupAddress != 255 && x.Group.ApplicationAddress == n.Group.ApplicationAddress && x.Group.SelectedGroupAddress == n.Group.SelectedGroupAddress);
                return pair;
            });

            this.AvailableChannelsBindable.Clear();
            this.AvailableChannelsBindable.AddRange(avaialbechannelsCollection.ToList());

            // With mask 0, no channel is restored.
            var channel = this.interlocksetlinkedchannels.LastOrDefault(x => interlockMask > 0 && (x.InterlockMask == interlockMask && x.ChannelInterlockPriority == this.ChannelInterlockPriority)); // last will always bet the channel selected, as the collection is ordered

            if (channel != null)
            {
                // The backing field is written instead of the setter, so restoring does not call
                // back into ChangeChannelSelection. Threshold, group address (255 without a group)
                // and group name are then copied from that channel.
                this.selectedchannel = this.AvailableChannelsBindable.FirstOrDefault(x => x.SelectedValue == channel.ChannelNumber);

                this.SelectedTurnOnThreshold = channel.Advanced.TurnOnThreshold;
                this.SelectedGroupAddress = channel.Group?.SelectedGroupAddress ?? 255; 
                this.SelectedGroupName = channel.Group?.SelectedGroup?.Name ?? string.Empty;
            }
        }
    }

    public void UpdateAvailableChannels(IEnumerable<NCCRELDNChannel> items) => this.interlocksetlinkedchannels = items;

    /// <summary>
    /// For example, priority 7 shows as PR7.
    /// </summary>
    public override string ToString() => $"PR{this.ChannelInterlockPriority}";

    public override bool GetPropertyHasStandardValues(string propertyname)
    {
        return base.GetPropertyHasStandardValues(propertyname);
    }

    /// <summary>
    /// The argument is ignored; the slot always asks its owner to remove this slot.
    /// </summary>
    public void RemoveInterlockSet(object item)
    {
        this.parent.RemoveInterlockSet(this);
    }

    #region IDisposable        

    /// <summary>
    /// Releases nothing; it only marks disposal as done.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!this._disposedValue)
        {
            if (disposing)
            {
            }

            this._disposedValue = true;
        }
    }

    void System.IDisposable.Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        this.Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
