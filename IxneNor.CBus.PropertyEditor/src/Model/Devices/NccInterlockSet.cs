/*
 * Maintains one channel interlock set for a device's property grid: a variable number of priority
 * slots, each able to claim one channel from a shared channel cache. Changing the slot count,
 * changing a slot's channel or removing a slot all lead to the same steps. The set's mask is
 * recomputed as the OR of 1 shifted by each selected channel number. That mask and the slot
 * priorities are written onto the shared channel objects, and channels that left the set are
 * cleared. Slots live in a cache bound, sorted by descending priority, to ChannelPrioritySection
 * on the dispatcher scheduler, and the parent is notified after each change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;
using Splat;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    /// <summary>
    /// One interlock set shown as an expandable row; its slots act as its children and ask it to
    /// remove them through IChannelInterlockRemoveSupport.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class NccInterlockSet : BasePropertyEditorObject, IChannelInterlockRemoveSupport, IChannelInterlockSetParentDevice, System.IDisposable
    {
        /// <summary>
        /// Lower bound applied by the NumberOfChannelsSelected setter and by RemoveInterlockSet,
        /// which refuses to go below it.
        /// </summary>
        private const int MinimumChannelsPerInterlockSet = 2;

        private bool _disposedValue;

        /// <summary>
        /// Channels a slot may offer. UpdateAvailableChannelsForTheInterlockSet fills it with
        /// channels that are unassigned (mask 0) or already carry this set's mask, keyed by channel
        /// number so each appears once.
        /// </summary>
        private SourceCache<NCCRELDNChannel, int> availablechannelscache = new (p => p.ChannelNumber);

        /// <summary>
        /// Choices for the NumberOfChannelsSelected combo box, rebuilt by
        /// UpdateAvailabeleChannelsCount.
        /// </summary>
        private ObservableCollection<KeyValueSelectionPair> availabelechannelscounts = new ObservableCollection<KeyValueSelectionPair>();

        /// <summary>
        /// Priority slots, keyed by each slot's GetHashCode; the constructor binds this cache,
        /// sorted by descending priority, to ChannelPrioritySection.
        /// </summary>
        private SourceCache<NccInterlockSetChannelPriority, int> channelprioritysectioncache = new (p => p.GetHashCode());

        private IChannelInterlockRemoveSupport parent;

        private ISchedulerService schedulerservice;

        /// <summary>
        /// Shared channel objects; this class writes InterlockMask and ChannelInterlockPriority
        /// directly onto them.
        /// </summary>
        private SourceCache<NCCRELDNChannel, int> channelscache;

        /// <summary>
        /// The top slot priority is this value minus one.
        /// </summary>
        private int supportedchannelscount;

        private int numberofchannelsselected;

        /// <summary>
        /// Latest value pushed by the observable given to the constructor, added to the current
        /// selection to cap the offered counts.
        /// </summary>
        private int availablechannelscount;

        /// <summary>
        /// OR of 1 shifted left by each selected channel number; 0 when no slot has a channel.
        /// </summary>
        private int interlockmask;

        /// <summary>
        /// Subscriptions are attached before NumberOfChannelsSelected is assigned, so the two empty
        /// slots that setter creates reach ChannelPrioritySection. Those slots take priorities
        /// MaximumInterlockPriority and one below.
        /// </summary>
        public NccInterlockSet(int index, IChannelInterlockRemoveSupport parent, int supportedChannelsCount, IObservable<int> observablechannelsavailable, SourceCache<NCCRELDNChannel, int> channelsCache, ISchedulerService schsvc)
        {
            this.InterlockSetIndex = index;

            this.parent = parent;

            // A null scheduler service falls back to the one registered with the service locator.
            this.schedulerservice = schsvc ?? Locator.Current.GetService<ISchedulerService>();

            this.channelscache = channelsCache;

            this.supportedchannelscount = supportedChannelsCount;

            this.DisplayName = Language.PropertyEditor.ChannelInterlockSet;

            // Each report of the free channel count rebuilds the list of selectable slot counts.
            observablechannelsavailable.Subscribe(x =>
            {
                this.availablechannelscount = x;

                this.UpdateAvailabeleChannelsCount();
            });

            // Sorting descending keeps the highest priority slot first in the grid. The binding
            // runs on the dispatcher, and every cache change re-raises NumberOfChannelsSelected so
            // the grid refreshes it.
            this.channelprioritysectioncache.Connect().SortBy(x => x.ChannelInterlockPriority, SortDirection.Descending)
                                                      .ObserveOn(schedulerservice.Dispatcher)
                                                      .Bind(this.ChannelPrioritySection).Subscribe(_ =>
                                                      {
                                                          this.RaisePropertyChanged(nameof(NumberOfChannelsSelected));
                                                      });

            this.NumberOfChannelsSelected = MinimumChannelsPerInterlockSet;
        }

        [PromoteItems]
        [Browsable(true)]
        [ReadOnly(false)]
        [Editor(typeof(InterlockSetChannelPriorityPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        [Display(Name = "ChannelInterlockSet", Description = "CategoryInterlockChannels", GroupName = "CategoryInterlockChannels", ResourceType = typeof(Language.PropertyEditor), Order = 7)]
        public IObservableCollection<NccInterlockSetChannelPriority> ChannelPrioritySection { get; set; } = new ObservableCollectionExtended<NccInterlockSetChannelPriority>();

        /// <summary>
        /// For example, 8 supported channels give a top priority of 7, and the slots count down 7,
        /// 6, 5.
        /// </summary>
        private int MaximumInterlockPriority => this.supportedchannelscount - 1; // since Array Counting starts from 0!

        [Browsable(false)]
        public int InterlockSetIndex { get; set; }

        [Browsable(true)]
        [Display(Name = "NumberOfChannelToInterlock", Description = "NumberOfChannelToInterlock", GroupName = "CategoryInterlockChannels", ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int NumberOfChannelsSelected
        {
           get { return this.numberofchannelsselected; }
            // Values below two are raised to two. The slot list is rebuilt before the backing
            // field is stored, and it is rebuilt even when the value is unchanged. Assigning the
            // current value therefore still reapplies priorities, names and the mask.
            set
            {
                if (value < MinimumChannelsPerInterlockSet)
                {
                    value = MinimumChannelsPerInterlockSet;
                }

                this.UpdateChannelPriorityCollection(value);

                this.RaiseAndSetIfChanged(ref this.numberofchannelsselected, value);

                // Refreshes the offered counts after the new selection is stored.
                this.UpdateAvailabeleChannelsCount();
            }
        }

        [Browsable(false)]
        public int InterlockMask
        {
            get { return this.interlockmask; }
            set
            {
                this.SetPropertyIfChanged(ref this.interlockmask, value);
            }
        }

        /// <summary>
        /// Clearing and refilling inside one Edit lets subscribers see a single change. For
        /// example, mask 9 keeps the channels stamped with 9 plus every channel with mask 0.
        /// </summary>
        private void UpdateAvailableChannelsForTheInterlockSet(int interlockMask)
        {
            this.availablechannelscache.Edit(x =>
            {
                x.Clear();

                x.AddOrUpdate(this.channelscache.Items.Where(c => c.InterlockMask == interlockMask || c.InterlockMask == 0));
            });
        }

        /// <summary>
        /// Offers every count from two up to the current selection plus the free channels; for
        /// example, 3 free channels with 2 selected give choices 2 to 5. If that sum is below two,
        /// the list stays empty.
        /// </summary>
        private void UpdateAvailabeleChannelsCount()
        {
            // Ger current number of NumberOfChannelSelected
            var currentselectedvalue = this.NumberOfChannelsSelected;
            this.availabelechannelscounts.Clear();

            for (int index = MinimumChannelsPerInterlockSet; index <= this.availablechannelscount + currentselectedvalue; index++)
            {
                this.availabelechannelscounts.Add(new KeyValueSelectionPair { SelectedValue = index, DisplayValue = $"{index}" });
            }

            this.RaisePropertyChanged(nameof(NumberOfChannelsSelected));
        }

        /// <summary>
        /// Grows or shrinks the slot list to newvalue while keeping the existing slot objects,
        /// working in the cache's item order. New slots count down from the last slot's priority,
        /// with a floor of 0; for example, slots at 7 and 6 growing to 4 add slots at 5 and 4.
        /// Dropped slots are taken from the end, and their channels are collected so the refresh
        /// can unassign them.
        /// </summary>
        private void UpdateChannelPriorityCollection(int newvalue)
        {
            var priorityList = this.channelprioritysectioncache.Items.ToList();

            var previousCount = this.channelprioritysectioncache.Count;

            var newInterlockPriority = priorityList.Any() ? priorityList.Last().ChannelInterlockPriority - 1 : this.MaximumInterlockPriority;

            List<NCCRELDNChannel> removablechannels = new ();

            // Add to collection depending on the values
            if (previousCount < newvalue)
            {
                for (int indexitems = previousCount; indexitems < newvalue; indexitems++)
                {
                    if (newInterlockPriority < 0)
                    {
                        newInterlockPriority = 0;
                    }

                    priorityList.Add(new NccInterlockSetChannelPriority(this, this.channelscache.AsObservableCache(), newInterlockPriority, this.schedulerservice));
                    newInterlockPriority--;
                }
            }

            // Remove linked Channels and remove items from collection to match the selection of new values
            if (previousCount > newvalue)
            {
                // remove the channels that are to be removed
                var toberemoved = previousCount - newvalue;

                // Only dropped slots that have a selected channel contribute a channel to
                // unassign.
                var removablepriorityitems = priorityList.TakeLast(toberemoved);

                foreach (var priorityitem in removablepriorityitems)
                {
                    if (priorityitem.SelectedChannel != null)
                    {
                        var item = this.channelscache.Items.FirstOrDefault(x => x.ChannelNumber == priorityitem.SelectedChannel.SelectedValue);

                        if (item != null)
                        {
                            removablechannels.Add(item);
                        }
                    }
                }

                priorityList.RemoveMany(removablepriorityitems);
            }

            this.RefreshPriorityListWithNewCollection(priorityList, removablechannels);
        }

        // this function is intentially written to reset all members - used for after selecting new number of channels
        private void RefreshPriorityListWithNewCollection(List<NccInterlockSetChannelPriority> prioritylist, IEnumerable<NCCRELDNChannel> removablechannels)
        {
            this.UpdatePriorityOfCollectionAndLinkedChannels(prioritylist);

            this.UpdateChannelPrioritySectionNames(prioritylist);

            this.UpdatePriorityCache(prioritylist);

            // Get new mask
            var maskvalue = this.GetNewInterlockMask();

            // Update Channels
            this.UpdateChannelsBasedOnInterlockMask(maskvalue);

            // Remove Interlock Mask from Unlinked Channels
            this.UnlinkChannelsFromInterlockSet(removablechannels);

            // re-Update Avaialble Channels as the linked cache of channels has changed

            this.RefreshPriorityCollectionIfMaskChanged(maskvalue);

            this.UpdatePrioritySelectionEnable();

            this.InterlockMask = maskvalue;

            this.RaiseInterlockSetSectionChange();
        }

        /// <summary>
        /// Walks the slots in cache order and enables each one up to and including the first slot
        /// with no channel; every slot after it is disabled, so channels are picked one slot at a
        /// time. For example, selected, empty, empty gives enabled, enabled, disabled.
        /// </summary>
        private void UpdatePrioritySelectionEnable()
        {
            var enable = true;
            foreach (var item in this.channelprioritysectioncache.Items)
            {
                item.IsEnabled = enable;
                if (enable && item.SelectedChannel == null)
                {
                    enable = false;
                }
            }
        }

        /// <summary>
        /// Renumbers slots by list position, giving the first MaximumInterlockPriority and each
        /// next one less, and copies each priority onto the slot's channel. For example, removing
        /// the middle slot of 7, 6, 5 leaves 7 and 6. Null entries are skipped without using up a
        /// priority.
        /// </summary>
        private void UpdatePriorityOfCollectionAndLinkedChannels(List<NccInterlockSetChannelPriority> prioritylist)
        {
            var highestPriority = this.MaximumInterlockPriority;

            for (int index = 0; index < prioritylist.Count; index++)
            {
                var item = prioritylist[index];

                if (item == null)
                {
                    continue;
                }

                item.ChannelInterlockPriority = highestPriority;

                if (item.SelectedChannel != null)
                {
                    var channel = this.channelscache.Items.FirstOrDefault(x => x.ChannelNumber == item.SelectedChannel.SelectedValue);

                    if (channel != null)
                    {
                        channel.ChannelInterlockPriority = highestPriority;
                    }
                }

                highestPriority--;
            }
        }

        /// <summary>
        /// Returns channels to the unassigned state (mask 0, priority 0), so any slot whose list is
        /// rebuilt can offer them again.
        /// </summary>
        private void UnlinkChannelsFromInterlockSet(IEnumerable<NCCRELDNChannel> channels)
        {
            foreach (var channel in channels)
            {
                if (channel == null)
                {
                    continue;
                }

                channel.InterlockMask = 0;
                channel.ChannelInterlockPriority = 0;
            }
        }

        /// <summary>
        /// Replaces the whole slot cache in one Edit, so the bound ChannelPrioritySection is
        /// re-sorted from this list.
        /// </summary>
        private void UpdatePriorityCache(List<NccInterlockSetChannelPriority> prioritylist)
        {
            this.channelprioritysectioncache.Edit(a =>
            {
                a.Clear();

                a.AddOrUpdate(prioritylist);
            });
        }

        /// <summary>
        /// Blanks every name, then labels the highest and lowest priority slots; with a single
        /// slot, the lowest label overwrites the highest.
        /// </summary>
        private void UpdateChannelPrioritySectionNames(IEnumerable<NccInterlockSetChannelPriority>? collection)
        {
            if (collection == null || !collection.Any())
            {
                return;
            }

            collection = collection.OrderByDescending(x => x.ChannelInterlockPriority);

            for (int index = 0; index < collection.Count(); index++)
            {
                collection.ElementAt(index).DisplayName = string.Empty;
            }

            collection.First().DisplayName = Language.PropertyEditor.HighestPriority;
            collection.Last().DisplayName = Language.PropertyEditor.LowestPriority;
        }

        /// <summary>
        /// Bit i of the mask stands for channel number i, and each set bit stamps the whole mask
        /// onto that channel. Only channel numbers below the cache's count are checked, and
        /// channels whose bit is clear are left as they are.
        /// </summary>
        private void UpdateChannelsBasedOnInterlockMask(int mask)
        {
            var bitarray = new BitArray(BitConverter.GetBytes(mask));

            for (int chanelindex = 0; chanelindex < this.channelscache.Count; chanelindex++)
            {
                if (bitarray[chanelindex])
                {
                    // Get the one in the master collection
                    var channel = this.channelscache.Items.FirstOrDefault(x => x.ChannelNumber == chanelindex);

                    if (channel != null)
                        channel.InterlockMask = mask;
                }
            }
        }

        /// <summary>
        /// Slots without a channel are skipped; for example, slots on channels 0 and 3 give 1 | 8 =
        /// 9.
        /// </summary>
        private int GetNewInterlockMask()
        {
            var value = 0;

            foreach (var item in this.channelprioritysectioncache.Items)
            {
                var selectedval = item.SelectedChannel?.SelectedValue ?? -1;

                if (selectedval < 0)
                {
                    continue;
                }

                value |= 1 << selectedval;
            }

            return value;
        }

        /// <summary>
        /// Rebuilds the selectable channels for the given mask, then has every slot take that list
        /// and re-read its channel for the mask.
        /// </summary>
        public void RefreshPriorityCollectionIfMaskChanged(int mask)
        {
            this.UpdateAvailableChannelsForTheInterlockSet(mask);

            foreach (var item in this.channelprioritysectioncache.Items)
            {
                item.UpdateAvailableChannels(this.availablechannelscache.Items);
                item.InitialiseUsingInterlockMask(mask);
            }
        }

        /// <summary>
        /// Loads the set from channels already stamped with interlockMask; for example, three such
        /// channels give three slots. Clearing the cache first makes the setter build every slot
        /// fresh with no channel. That rebuild stamps mask 0, so the lists and slots are then set
        /// up again with the real mask, which lets each slot find the channel at its priority.
        /// </summary>
        public void InitialiseUsingInterlockMask(int interlockMask)
        {
            // Clear Existing Item
            this.channelprioritysectioncache.Clear();

            // Find the number of channels belonging to the interlockmask
            var channelscount = this.channelscache.Items.Count(x => x.InterlockMask == interlockMask);

            // Update the next to that number, or 2 if its less than 2
            this.NumberOfChannelsSelected = channelscount < MinimumChannelsPerInterlockSet ? MinimumChannelsPerInterlockSet : channelscount;

            // re-Update Avaialble Channels as the linked cache of channels has changed
            this.UpdateAvailableChannelsForTheInterlockSet(interlockMask);

            foreach (var item in this.channelprioritysectioncache.Items)
            {
                item.UpdateAvailableChannels(this.availablechannelscache.Items);
                item.InitialiseUsingInterlockMask(interlockMask);
            }

            this.UpdatePrioritySelectionEnable();

            this.InterlockMask = interlockMask;
        }

        /// <summary>
        /// Called from a slot's SelectedChannel setter; it ignores a null slot, an unchanged value
        /// and a cleared selection (-1). The chosen channel takes the slot's priority, and the
        /// previous channel is unassigned. The mask is then recomputed from all slots and stamped
        /// onto their channels, which is where the new channel joins the set. For example, moving a
        /// slot from channel 3 to 5 beside channel 0 changes the mask from 9 to 33.
        /// </summary>
        public void ChangeChannelSelection(NccInterlockSetChannelPriority item, int oldValue, int newValue)
        {
            if (item == null)
            {
                return;
            }

            if (oldValue == newValue)
            {
                return;
            }

            if (newValue == -1)
            {
                return;
            }

            // Update itself
            var channel = this.channelscache.Items.FirstOrDefault(x => x.ChannelNumber == newValue);
            if (channel != null)
            {
                channel.ChannelInterlockPriority = item.ChannelInterlockPriority;
            }

            //Remove the linked one
            if (oldValue > -1) // value < 0 is unutilized channels, can't remove those
            {
                channel = this.channelscache.Items.FirstOrDefault(x => x.ChannelNumber == oldValue);

                if (channel != null)
                {
                    channel.InterlockMask = 0;
                    channel.ChannelInterlockPriority = 0;
                }
            }

            var maskvalue = this.GetNewInterlockMask();

            this.UpdateChannelsBasedOnInterlockMask(maskvalue);

            // Disable Next Selections, as we can;t re-use them
            this.UpdatePrioritySelectionEnable();

            this.InterlockMask = maskvalue;

            this.RaiseInterlockSetSectionChange();
        }

        /// <summary>
        /// Empty text, so the row for the set shows no value string of its own.
        /// </summary>
        public override string ToString() => string.Empty;

        /// <summary>
        /// Sets start expanded.
        /// </summary>
        protected override bool GetDefaultIsExpaned() => true;

        /// <summary>
        /// Every property's visibility is decided by the base class.
        /// </summary>
        public override bool GetPropertyVisibility(string propertyname)
        {
            var propname = propertyname switch
            {
                _ => propertyname
            };

            return base.GetPropertyVisibility(propertyname);
        }

        /// <summary>
        /// Only NumberOfChannelsSelected has a fixed set of choices.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname) => propertyname switch
        {
            nameof(NumberOfChannelsSelected) => true,
            _ => base.GetPropertyHasStandardValues(propertyname)
        };

        /// <summary>
        /// Those choices are the count list kept by UpdateAvailabeleChannelsCount.
        /// </summary>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname) => propertyname switch
        {
            nameof(NumberOfChannelsSelected) => this.availabelechannelscounts,
            _ => base.GetStandardValuesForProperty(propertyname),
        };

        /// <summary>
        /// Removes one slot when a slot asks. It does nothing when only two slots remain, when item
        /// is null or when item is not a slot. Slots are ordered by descending priority so
        /// renumbering keeps their relative order. The backing field is decremented directly, which
        /// skips the setter's resize. The removed slot's channel is passed on to be unassigned; it
        /// is a null entry when the slot had none, and the unlink step skips nulls.
        /// </summary>
        public void RemoveInterlockSet(object item)
        {
            if (this.channelprioritysectioncache.Count < MinimumChannelsPerInterlockSet + 1 || item == null)
            {
                return;
            }

            //Update Priority Values
            var prioritylist = this.channelprioritysectioncache.Items.OrderByDescending(x => x.ChannelInterlockPriority).ToList();

            if (item is NccInterlockSetChannelPriority interlockSetChannelPriority)
            {
                //Reset Lined Channels
                var chnumber = interlockSetChannelPriority.SelectedChannel?.SelectedValue ?? -1;

                var channel = this.channelscache.Items.FirstOrDefault(x => x.ChannelNumber == chnumber);

                // Remove Priority Item
                prioritylist.Remove(interlockSetChannelPriority);

                this.numberofchannelsselected--;

                // Update Channels And Header and Update Interlock Mask
                this.RefreshPriorityListWithNewCollection(prioritylist, new NCCRELDNChannel?[] { channel! });
            }
        }

        #region IDisposable        

        /// <summary>
        /// Forwards only when the parent also implements IChannelInterlockSetParentDevice;
        /// otherwise nothing happens.
        /// </summary>
        public void RaiseInterlockSetSectionChange()
        {
            (this.parent as IChannelInterlockSetParentDevice)?.RaiseInterlockSetSectionChange();
        }

        /// <summary>
        /// Holds no resources; it only records disposal so that repeat calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                }

                this._disposedValue = true;
            }
        }

        /// <summary>
        /// Reachable only through an IDisposable reference.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
