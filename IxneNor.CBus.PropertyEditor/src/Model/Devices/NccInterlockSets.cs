/*
 * Keeps the interlock sets of a relay device's channels for the property editor, along with one
 * switching delay shared by all of them. The sets live in a SourceCache, which is bound into
 * InterlockSetSection on the dispatcher scheduler. Each add or remove, and each change to a set's
 * NumberOfChannelsSelected, recomputes the free-channel count and notifies the parent device.
 * Loading rebuilds the sets from the distinct nonzero InterlockMask values in the shared channel
 * cache. Removing a set resets the mask and priority of its channels. Edits to a channel's name,
 * threshold or group make every set refresh its priority collection.
 */
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData;
using DynamicData.Binding;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json.Serialization;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.Services;
using Splat;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
	using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class NccInterlockSets : BasePropertyEditorObject, IChannelInterlockAddSupport, IChannelInterlockRemoveSupport, IChannelInterlockSetParentDevice
	{
		/// <summary>
		/// The delay is edited in seconds and stored in milliseconds. At the 65 s maximum the
		/// stored value is 65000, which stays under the two-byte limit of 65535.
		/// </summary>
		private const double Switching_Delay_Default   = 0.5;
		private const double Switching_Delay_Increment = 0.1;
		private const double Switching_Delay_Minimum   = 0.0;
		private const double Switching_Delay_Maximum   = 65;

		[Browsable(true)]
		[ReadOnly(false)]
		[PromoteItems]
		[Display(Name = nameof(PropertyEditor.ChannelInterlockSetX), Description = nameof(PropertyEditor.CategoryInterlockChannels), GroupName = nameof(PropertyEditor.CategoryInterlockChannels), ResourceType = typeof(PropertyEditor), Order = 7)]
		[Editor(typeof(InterlockSetHeaderPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
		public IObservableCollection<NccInterlockSet> InterlockSetSection { get; set; } = new ObservableCollectionExtended<NccInterlockSet>();

		/// <summary>
		/// PP attribute keys owned by this object. InitialiseFromAttributes passes only these keys
		/// to the base class. The constructor adds the switching-delay key.
		/// </summary>
		List<string> interlockSetsPpAttributesName = new List<string>();

		private readonly ISchedulerService schedulerService;

		private          BasePropertyEditorObject   parentDevice;
		private readonly int                        supportedchannelscount;
		/// <summary>
		/// Each set is keyed by its GetHashCode. RemoveInterlockSet finds the entry by recomputing
		/// that key, so a set's hash must not change while it is in the cache.
		/// </summary>
		private readonly SourceCache<NccInterlockSet, int> interlocksetcache   = new SourceCache<NccInterlockSet, int>(p => p.GetHashCode());
		/// <summary>
		/// This channel cache is supplied by the caller and shared with it. This class reads
		/// InterlockMask and writes both InterlockMask and ChannelInterlockPriority on its
		/// channels.
		/// </summary>
		private readonly SourceCache<NCCRELDNChannel, int> channelscache;

		/// <summary>
		/// Stores the number of channels available for interlocking
		/// </summary>
		private int numberofchannelsavailable;

		/// <summary>
		/// NCC Interlock Set Channel selection available channels observable
		/// </summary>
		private readonly IObservable<int> observablechannelsavailable;

		/// <summary>
		/// Switching Delay for all the interlocks in seconds: defaults to 0.5s, stepped in 0.1s increments from 0s to 65s.
		/// Stored among Interlock Set Properties as milliseconds, with 2-byte HEX
		/// </summary>
		private NumberStepperControlVM switchingdelay;

		[Browsable(true)]
        [ReadOnly(true)]
        [IxneNor.CBus.PropertyEditor.Editors.Info(typeof(IxneNor.CBus.Language.PropertyEditor),
            "InterlockSwitchingDelayInfo")]
        [Display(Name = nameof(PropertyEditor.InterlockSwitchingDelay),                 GroupName = nameof(PropertyEditor.CategoryInterlockChannels),
               Order        = 6,
               ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor),
               Description  = nameof(PropertyEditor.CategoryInterlockChannels))]
        [Editor(typeof(NumberStepperPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public NumberStepperControlVM SwitchingDelay => switchingdelay;

		/// <summary>
		/// Property to store and notify the number of unselected available channels from interlock USP
		/// </summary>
		[Browsable(false)]
		public int NumberOfChannelsAvailable
		{
			get => numberofchannelsavailable;
			set => this.SetPropertyIfChanged(ref numberofchannelsavailable, value);
		}

		/// <summary>
		/// When schsvc is null, the scheduler is resolved through Splat's Locator. If peObject is
		/// not a BasePropertyEditorObject, parentDevice is null and UpdateParent does nothing.
		/// </summary>
		public NccInterlockSets(IPropertyEditorObject peObject, int supportedChannelsCount, SourceCache<NCCRELDNChannel, int> channelsCache, ISchedulerService schsvc)
		{
			schedulerService = schsvc ?? Locator.Current.GetService<ISchedulerService>();

			parentDevice           = peObject as BasePropertyEditorObject;
			supportedchannelscount = supportedChannelsCount;
			channelscache          = channelsCache;

			NoChannelsInterlock = string.Empty;


            // Every channel starts out free, because the cache holds no sets until
            // InitialiseFromAttributes or AddInterlockSet runs.
            numberofchannelsavailable = supportedchannelscount;
			switchingdelay = new NumberStepperControlVM
										{
											Value    = Switching_Delay_Default,
											SmallChange   = Switching_Delay_Increment,
											MinValue = Switching_Delay_Minimum,
											MaxValue = Switching_Delay_Maximum
										};
			switchingdelay.BindIsModifiedTo(peObject);

			// Every set receives this same observable, so all of them see one shared free-channel
			// count.
			observablechannelsavailable = this.WhenAnyValue(x => x.NumberOfChannelsAvailable);

			// Bind runs before Subscribe in this pipeline, so the callback recounts from
			// InterlockSetSection after it has already received the add, remove or clear.
			interlocksetcache.Connect()
							 .ObserveOn(schedulerService.Dispatcher)
							 .Bind(InterlockSetSection)
							 .Subscribe(_ =>
										{
											UpdateAvailableChannelsCount();
											UpdateParent();
										});

			// This second pipeline has AutoRefresh, so it also fires when a set's
			// NumberOfChannelsSelected changes. The first pipeline only reacts to adds and
			// removes.
			interlocksetcache.Connect()
							 .AutoRefresh(x => x.NumberOfChannelsSelected)
							 .ObserveOn(schedulerService.Dispatcher)
							 .Subscribe(_ =>
										{
											UpdateAvailableChannelsCount();
											UpdateParent();
										});

			// Changes to a channel's name, turn-on threshold, group address or group name ask
			// every set to refresh its priority collection against its current mask, and then
			// notify the parent.
			channelscache.Connect()
						 .AutoRefresh(x => x.ChannelName)
						 .AutoRefresh(x => x.Advanced.TurnOnThreshold)
						 .AutoRefresh(x => x.Group.SelectedGroupAddress)
						 .AutoRefresh(x => x.Group.SelectedGroup.Name)
						 .ObserveOn(schedulerService.Dispatcher)
						 .Subscribe(_ => { RaiseInterlockSetSectionChange(); });

			interlockSetsPpAttributesName.Add(KnownPP.RelayInterlockSwitchingDelay);
		}

		[Browsable(true)]
		[ReadOnly(true)]
		[Display(Name = nameof(PropertyEditor.NoChannelsInterlock), GroupName = nameof(PropertyEditor.CategoryInterlockChannels), Description = nameof(PropertyEditor.CategoryInterlockChannels), ResourceType = typeof(PropertyEditor), Order = 6)]
		[Editor(typeof(TextPlaceholderCategoryEditor), typeof(CategoryEditor))]
		public string NoChannelsInterlock { get; set; }

		/// <summary>
		/// IsInitialising and IsCancel are reset in finally, so they are cleared even if parsing
		/// throws.
		/// </summary>
		public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, Boolean isInitializing = true, Boolean isCancel = false)
		{
			try
			{
				var attribuesDetails           = GetOidEntryFromDbAttribute(attributes);
				var ppattributesinterlockSets = new Dictionary<string, string>(ppattributes.Where(d => interlockSetsPpAttributesName.Contains(d.Key)));

				base.InitialiseFromAttributes(attribuesDetails, ppattributesinterlockSets, customattributes,daliattributes,isInitializing, isCancel);

				IsInitialising = isInitializing;
				IsCancel       = isCancel;

				if (ppattributes != null)
				{
					if (ppattributes.ContainsKey(KnownPP.RelayInterlockSwitchingDelay))
					{
						// The stored value is hex milliseconds. For example, "01F4" is 500, which
						// gives 0.5 s.
						SwitchingDelay.Value = DataHelper.ConvertToInteger(ppattributes[KnownPP.RelayInterlockSwitchingDelay], 16) / 1000.0;
					}

					// Each distinct mask maps to one set, so channels that share a mask form a
					// single set. Mask 0 means the channel is in no set. For example, channel
					// masks 3, 3, 12 and 0 produce two sets, indexed 0 and 1 in channel order.
					var allinterlockmask = new Dictionary<int, NccInterlockSet>();

					var intlkIndex = 0;
					//make the nccinterlock set in ram from each channel
					foreach (var channel in channelscache.Items)
					{
						if (channel.InterlockMask > 0 && !allinterlockmask.ContainsKey(channel.InterlockMask))
						{
							var intrlkset = new NccInterlockSet(intlkIndex, this, supportedchannelscount, observablechannelsavailable, channelscache, schedulerService);

							allinterlockmask[channel.InterlockMask] = intrlkset;

							intrlkset.InitialiseUsingInterlockMask(channel.InterlockMask);

							intlkIndex++;
						}
					}


					// The clear and the adds are done in one Edit, so the subscribers receive a
					// single change set and recount once.
					interlocksetcache.Edit(c =>
										   {
											   c.Clear();
											   c.AddOrUpdate(allinterlockmask.Values);
										   });
				}
			}
			finally
			{
				IsInitialising = false;
				IsCancel       = false;
			}
		}

		public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<Int32, IDictionary<String, String>> daliattributes)
		{
			base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes,out daliattributes);

			// Seconds are converted back to milliseconds, and the int cast truncates the result.
			// For example, 0.5 becomes 500.
			ppattributes[KnownPP.RelayInterlockSwitchingDelay] = IxneNor.CBus.Core.DataHelper.ConvertToTwoByteHexaDecimalValue((int)(SwitchingDelay.Value * 1000));
		}

		public override bool GetPropertyVisibility(string propertyname)
		{
			switch (propertyname)
			{
                case nameof(NoChannelsInterlock):
					// The placeholder and the delay stepper are never shown together. Which one
					// appears depends on whether any set exists.
					return !InterlockSetSection.Any();

				case nameof(SwitchingDelay):
					return InterlockSetSection.Any();

				default:
					return base.GetPropertyVisibility(propertyname);
			}
		}

		public override string ToString()
		{
			return string.Empty;
		}

		public override IEnumerable<CategoryEditor> GetCategoryEditors()
		{
			return new CategoryEditorCollection
			{
				new CategoryEditor
				{
					// The interlock category is drawn through the
					// TextPlaceholderCustomControlTemplate and holds only the NoChannelsInterlock
					// property.
					Category    = PropertyEditor.CategoryInterlockChannels,
					EditorTemplateKey = "TextPlaceholderCustomControlTemplate",
					DisplayName = PropertyEditor.NoChannelsInterlock,
					
					Properties  = 
					{
						new CategoryEditorProperty
						{
							PropertyName = "NoChannelsInterlock",
						},
					}
				}
			};
		}

		/// <summary>
		/// Does nothing when the parent is null or does not implement
		/// IChannelInterlockSetParentDevice.
		/// </summary>
		private void UpdateParent()
		{
			(parentDevice as IChannelInterlockSetParentDevice)?.RaiseInterlockSetSectionChange();
		}

		/// <summary>
		/// The sum is taken over the bound collection rather than the cache. For example, with 8
		/// supported channels and sets holding 3 and 2 channels, 3 channels are available.
		/// </summary>
		private void UpdateAvailableChannelsCount()
		{
			var totalselectedchannelsinallinterlockset = InterlockSetSection.Sum(x => x.NumberOfChannelsSelected);

			NumberOfChannelsAvailable = supportedchannelscount - totalselectedchannelsinallinterlockset;
		}

		/// <summary>
		/// Items that are not an NccInterlockSet are ignored.
		/// </summary>
		public void RemoveInterlockSet(object item)
		{
			if (item is NccInterlockSet selectednccinterlockset)
			{
				// This query is lazy. The loop below enumerates it before the set is removed from
				// the cache.
				var channelstoremove = selectednccinterlockset.ChannelPrioritySection.Where(x => x.SelectedChannel != null).Select(x => x.SelectedChannel.SelectedValue);

				foreach (var channelnumber in channelstoremove)
				{
					var channel = channelscache.Items.FirstOrDefault(x => x.ChannelNumber == channelnumber);

					if (channel != null)
					{
						channel.ChannelInterlockPriority = (int)NccInterlockChannelPriorityValues.NoInterlockPriority;
						channel.InterlockMask            = (int)NccInterlockChannelPriorityValues.NoInterlockPriority;
					}
				}

				// After the set is removed, each remaining set refreshes against its own mask.
				interlocksetcache?.Remove(selectednccinterlockset);

				foreach (var interlockset in interlocksetcache.Items)
				{
					interlockset.RefreshPriorityCollectionIfMaskChanged(interlockset.InterlockMask);
				}

				if (interlocksetcache.Count == 0)
				{
					// All is used here only to visit every channel. The lambda always returns
					// true, so the loop never stops early. When no sets remain, every channel's
					// mask and priority are reset.
					channelscache.Items.All(x =>
											{
												x.InterlockMask            = (int)NccInterlockChannelPriorityValues.NoInterlockPriority;
												x.ChannelInterlockPriority = (int)NccInterlockChannelPriorityValues.NoInterlockPriority;

												return true;
											});
				}

				UpdateParent();
			}
		}

		/// <summary>
		/// The item argument is not used. The new index equals the current count, so with two sets
		/// present the new set gets index 2. Removing a set does not renumber the others.
		/// </summary>
		public void AddInterlockSet(object item)
		{
			var newindex = interlocksetcache.Items.Count();

			interlocksetcache.AddOrUpdate(new NccInterlockSet(newindex, this, supportedchannelscount, observablechannelsavailable, channelscache, schedulerService));
		}

		/// <summary>
		/// Refreshes every set against its current mask, then forwards the change to the parent.
		/// The channel-cache subscription also calls this method.
		/// </summary>
		public void RaiseInterlockSetSectionChange()
		{
			foreach (var interlockset in interlocksetcache.Items)
			{
				interlockset.RefreshPriorityCollectionIfMaskChanged(interlockset.InterlockMask);
			}

			UpdateParent();
		}
	}
}
