/*
 * Presents a device's interlock-channels section in the property editor by wrapping an
 * NccInterlockSets collection built from the given channel cache and delegating loading, saving,
 * category editors and additions to it. The constructor watches the collection's
 * NumberOfChannelsAvailable so that CanAddInterlockSet is true only while at least two channels
 * remain. When loading, the section keeps only its own PP attributes for the base class and hands
 * the full dictionaries to the sets. When saving, it takes the base output and overwrites its
 * existing keys with values from the sets. Modification notices are raised on the parent device.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reactive.Concurrency;
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
    using ActiproSoftware.Windows.Extensions;
    using DynamicData;
    using NLog;
    using ReactiveUI;
    using Splat;
    using Language = IxneNor.CBus.Language;
    using PropertyEditor = IxneNor.CBus.PropertyEditor;
    using IxneNor.CBus.Services;

    public class InterlockChannelsSection : BasePropertyEditorObject, IChannelInterlockSetParentDevice, IChannelInterlockAddSupport
    {
        /// <summary>
        /// Threshold for CanAddInterlockSet: with 2 or more available channels a set can be added,
        /// and with 1 or 0 it cannot.
        /// </summary>
        private const int MinimumChannelsRequired = 2;
        private readonly ObservableCollection<NccInterlockSet> interlocksetsection = new ObservableCollection<NccInterlockSet>();
        private ISchedulerService schedulerService;
        private BasePropertyEditorObject parentDevice = null;
        private int supportedchannelscount;
        private NccInterlockSets interlocksets;
        private bool canaddinterlockset;
        private SourceCache<NccInterlockSet, int> interlocksetcache = new SourceCache<NccInterlockSet, int>(p => p.GetHashCode());
        /// <summary>
        /// PP attribute keys that this section keeps for the base class when loading; the
        /// constructor adds only the relay interlock switching delay key.
        /// </summary>
        private List<string> interlockChannelsPpAttributesName = new List<string>();

        public InterlockChannelsSection(
            IPropertyEditorObject peObject,
            int supportedChannelsCount,
            SourceCache<NCCRELDNChannel, int> channelsCache,
            ISchedulerService schsvc)
        {
            // When no scheduler is passed in, the one registered with the Splat service locator is
            // used, and it is shared with the interlock sets.
            this.schedulerService = schsvc ?? Locator.Current.GetService<ISchedulerService>();
            // The `as` cast yields null when peObject is not a BasePropertyEditorObject.
            this.parentDevice = peObject as BasePropertyEditorObject;
            this.supportedchannelscount = supportedChannelsCount;
            // This is only a starting value, because the subscription below replaces it right
            // away.
            this.CanAddInterlockSet = true;

            // Create all Interlock sets
            this.interlocksets = new NccInterlockSets(this, supportedChannelsCount, channelsCache, this.schedulerService);
            // WhenAnyValue emits the current value as soon as it subscribes, so the flag is
            // recomputed at once and again on every later change. For example, 3 available
            // channels give true and 1 gives false.
            this.InterlockSets.WhenAnyValue(x => x.NumberOfChannelsAvailable)
            .Subscribe(m => this.CanAddInterlockSet = m >= MinimumChannelsRequired);
            this.interlockChannelsPpAttributesName.Add(KnownPP.RelayInterlockSwitchingDelay);
        }

        #region Device Section Edit Controls

        /// <summary>
        /// Gets or sets a value indicating whether whether an Interlock set can be added
        /// </summary>
        [Browsable(true)]
        [Display(Name = nameof(Language::PropertyEditor.AddInterlockSet), GroupName = nameof(Language::PropertyEditor.CategoryInterlockChannels), Description = nameof(Language::PropertyEditor.CategoryInterlockChannels), ResourceType = typeof(Language.PropertyEditor), Order = 5)]
        [Editor(typeof(PropertyEditor::Editors.AddInterlockSetCategoryEditor), typeof(CategoryEditor))]
        public bool CanAddInterlockSet
        {
            get => this.canaddinterlockset;
            set => this.SetPropertyIfChanged(ref this.canaddinterlockset, value);
        }


        /// <summary>
        /// Gets Interlocksets section
        /// </summary>
        [Browsable(true)]
        [PropertyEditor::Editors.IsExpanded(true)]
        [Display(Name = nameof(Language::PropertyEditor.ChannelInterlockSets), GroupName = nameof(Language::PropertyEditor.CategoryInterlockChannels), Description = nameof(Language::PropertyEditor.CategoryInterlockChannels), ResourceType = typeof(Language.PropertyEditor), Order = 6)]
        public NccInterlockSets InterlockSets { get => this.interlocksets; }
        #endregion

        #region Methods

        /// <inheritdoc/>
        public override void InitialiseFromAttributes(
            IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
            IDictionary<string, string> ppattributes,
            IDictionary<string, string> customattributes,
            IDictionary<int, IDictionary<string, string>> daliattributes,
            bool isInitializing = true,
            bool isCancel = false)
        {
            try
            {
                var dictionarywithoidentriesanddb = this.GetOidEntryFromDbAttribute(attributes);
                // Filters the PP attributes to the keys in interlockChannelsPpAttributesName, so
                // the base class sees only the switching delay entry and not the other device PP
                // values.
                var relevantpp = new Dictionary<string, string>(ppattributes.Where(d => this.interlockChannelsPpAttributesName.Contains(d.Key)));
                base.InitialiseFromAttributes(dictionarywithoidentriesanddb, relevantpp, customattributes, daliattributes, isInitializing, isCancel);
                // These flags are set after the base call and stay set while the sets load, so the
                // sets can see whether this is an initial load or a cancel.
                this.IsInitialising = isInitializing;
                this.IsCancel = isCancel;

                if (ppattributes != null)
                {
                    // The sets get the unfiltered dictionaries, because the interlock sets read
                    // their own keys from them.
                    this.InterlockSets.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);
                }

                // Tells bound views to read InterlockSets again once the sets have been reloaded.
                this.RaiseInterlockSetSectionChange();
            }
            finally
            {
                // Runs in finally, so both flags are cleared even when loading throws.
                this.IsInitialising = false;
                this.IsCancel = false;
            }
        }

        /// <inheritdoc/>
        public override void SerialiseAllAttributes(
            out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes,
            out IDictionary<string, string> ppattributes,
            out IDictionary<string, string> customattributes,
            out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            // The base output is the target dictionary, and the sets' output below only updates
            // entries that are already in it.
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);
            IDictionary<AttribueDetail, IDictionary<string, string>> subCategoryDbAttributes;
            IDictionary<string, string> subCategoryPpattributes;
            IDictionary<string, string> subCategoryCustomattributes;
            IDictionary<int, IDictionary<string, string>> subCategoryDaliattributes;
            this.InterlockSets.SerialiseAllAttributes(
                out subCategoryDbAttributes,
                out subCategoryPpattributes,
                out subCategoryCustomattributes,
                out subCategoryDaliattributes);

            // Entries that only the sets produced are dropped, and only keys the base class
            // already emitted get new values.
            UpdateRelevantAttributes(dbattributes, ppattributes, subCategoryDbAttributes, subCategoryPpattributes);
        }

        /// <inheritdoc/>
        protected override void SetIsModified()
        {
            // Sends the IsModified notice to the parent device instead of to this section, so the
            // parent's view picks up the change.
            this.parentDevice.RaisePropertyChanged(nameof(this.IsModified));
        }

        /// <inheritdoc/>
        public override IEnumerable<CategoryEditor> GetCategoryEditors()
        {
            // Header category for the section, which shows the add-interlock-set control through
            // the named template key.
            var interlockChannelSection = new CategoryEditor()
            {
                Category = Language::PropertyEditor.CategoryInterlockChannels,
                EditorTemplateKey = "AddInterlockSetCustomControlTemplate",
                DisplayName = Language::PropertyEditor.CategoryInterlockChannels
            };

            interlockChannelSection.Properties.AddRange(new[]
            {
                new CategoryEditorProperty()
                {
                    // Binds the header control to CanAddInterlockSet, so the add control follows
                    // the available channel count.
                    PropertyName = nameof(this.CanAddInterlockSet)
                }
            });

            var categoryEditors = new CategoryEditorCollection()
            {
                interlockChannelSection
            };
            // The header comes first and the sets' own category editors follow it in the returned
            // collection.
            categoryEditors.AddRange(this.InterlockSets.GetCategoryEditors());
            return categoryEditors;
        }

        /// <summary>
        /// Only overwrites and never adds. For example, attributes {A:{x:1}} with
        /// subCategoryDbAttributes {A:{x:2,y:3}, B:{z:4}} gives {A:{x:2}}, so y and B are ignored,
        /// and PP keys follow the same rule.
        /// </summary>
        public static void UpdateRelevantAttributes(
          IDictionary<AttribueDetail, IDictionary<string, string>> attributes,
          IDictionary<string, string> ppattributes,
          IDictionary<AttribueDetail, IDictionary<string, string>> subCategoryDbAttributes,
          IDictionary<string, string> subCategoryPpattributes)
        {
            foreach (var dbattribute in subCategoryDbAttributes)
            {
                if (attributes.ContainsKey(dbattribute.Key))
                {
                    foreach (var attdictionaryvalue in dbattribute.Value)
                    {
                        // Checks each inner key separately, so a detail that exists in both
                        // dictionaries still takes only the fields the base output already holds.
                        if (attributes[dbattribute.Key].ContainsKey(attdictionaryvalue.Key))
                            attributes[dbattribute.Key][attdictionaryvalue.Key] = attdictionaryvalue.Value;
                    }
                }
            }

            foreach (var ppattribute in subCategoryPpattributes)
            {
                if (ppattributes.ContainsKey(ppattribute.Key))
                    ppattributes[ppattribute.Key] = ppattribute.Value;
            }
        }

        /// <summary>
        /// Raise Interlockset Section Change
        /// </summary>
        public void RaiseInterlockSetSectionChange()
        {
            // Raises the change for InterlockSets itself and not for its members, so bound views
            // reload the whole collection.
            this.RaisePropertyChanged(nameof(this.InterlockSets));
        }

        /// <inheritdoc/>
        public void AddInterlockSet(object item)
        {
            // Adding is done by the sets, and any change to their available channel count reaches
            // CanAddInterlockSet through the constructor's subscription.
            this.InterlockSets.AddInterlockSet(item);
        }
        #endregion
    }
}
