using ReactiveUI;
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using DynamicData.Binding;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.PropertyEditor.Editors;
    using IxneNor.CBus.Services;
    using Splat;

    /// <summary>
    /// Base class for the advanced section of a dimmer channel.
    /// </summary>
    public class BaseDimmerChannelAdvancedSection : BasePropertyEditorObject
    {
        /// <summary>
        /// The channel index
        /// </summary>
        protected int channelIndex;

        /// <summary>
        /// The parent device
        /// </summary>
        protected BasePropertyEditorObject parentDevice;

        /// <summary>
        /// The scheduler service
        /// </summary>
        protected readonly ISchedulerService schedulerService;

        /// <summary>
        /// The network service
        /// </summary>
        protected readonly INetworkService networkService;

        /// <summary>
        /// The dialog service
        /// </summary>
        protected readonly IDialogService dialogService;

        /// <summary>
        /// The minimum level
        /// </summary>
        private int minLevelPercent = 0;

        /// <summary>
        /// The maximum level
        /// </summary>
        private int maxLevelPercent = byte.MaxValue;

        /// <summary>
        /// The advanced pp attributes name
        /// </summary>
        protected List<string> advancedPpAttributesName = new List<string>();

        /// <summary>
        /// The levels collection
        /// </summary>
        private ObservableCollectionExtended<KeyValueSelectionPair> levelsCollection = new ObservableCollectionExtended<KeyValueSelectionPair>();

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseDimmerChannelAdvancedSection"/> class.
        /// </summary>
        /// <param name="parentPEObject">The parent pe object.</param>
        /// <param name="chIndex">Index of the ch.</param>
        public BaseDimmerChannelAdvancedSection(IPropertyEditorObject parentPEObject, int chIndex, BaseDimmerServices svc = null)
        {
            // When a services record is passed, all three services come from it and the Splat
            // locator is never consulted. This lets tests or callers supply their own instances.
            if (svc is { } serv)
            {
                this.schedulerService = serv.SchedulerService;
                this.networkService = serv.NetworkService;
                this.dialogService = serv.DialogService;
            }
            else
            {
                this.schedulerService = Locator.Current.GetService<ISchedulerService>();
                this.networkService = Locator.Current.GetService<INetworkService>();
                this.dialogService = Locator.Current.GetService<IDialogService>();
            }

            // SetIsModified dereferences this field, so the parent is expected to derive from
            // BasePropertyEditorObject. The "as" cast leaves it null otherwise.
            this.parentDevice = parentPEObject as BasePropertyEditorObject;
            this.channelIndex = chIndex;
            this.DisplayName = Language.PropertyEditor.DimmerChannelAdvanced;
            // Replaces the empty collection from the field initializer with the fixed 0–100
            // percent list, which both level pickers filter.
            this.levelsCollection = this.GetLevelsCollection();
        }

        /// <summary>
        /// Gets or sets the minimum level.
        /// </summary>
        /// <value>
        /// The minimum level.
        /// </value>
        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.MinLevel), Description = nameof(Language.PropertyEditor.MinLevel), ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int MinLevelPercent
        {
            get => this.minLevelPercent;
            set
            {
                // Validation runs before the store, so a rejected value throws and leaves the
                // previous level in place.
                this.ValidateMinLevel(value);
                this.SetPropertyIfChanged(ref this.minLevelPercent, value);
                // GetConnectedPropertiesNameList pairs this property with MaxLevelPercent, so the
                // other picker is notified and its filtered list can be re-evaluated.
                this.RaiseConnectedPropertyChangeFor(nameof(this.MinLevelPercent));
            }
        }

        /// <summary>
        /// Gets or sets the maximum level.
        /// </summary>
        /// <value>
        /// The maximum level.
        /// </value>
        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.MaxLevel), Description = nameof(Language.PropertyEditor.MaxLevel), ResourceType = typeof(Language.PropertyEditor), Order = 2)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int MaxLevelPercent
        {
            get => this.maxLevelPercent;
            set
            {
                // Because max must stay above min, raising both levels past the current max means
                // setting max first. For example, to go from 10/20 to 30/40, set max to 40 and
                // then min to 30.
                this.ValidateMaxLevel(value);
                this.SetPropertyIfChanged(ref this.maxLevelPercent, value);
                this.RaiseConnectedPropertyChangeFor(nameof(this.MaxLevelPercent));
            }
        }

        /// <summary>
        /// Initializes the pp attributes.
        /// </summary>
        public virtual void InitializePpAttributes()
        {
            // Names are appended on every call, so calling this twice leaves duplicates in the
            // list.
            this.advancedPpAttributesName.Add("MinDimmingLevel");
            this.advancedPpAttributesName.Add("MaxDimmingLevel");
        }

        /// <summary>
        /// Gets the property enabled.
        /// </summary>
        /// <param name="propertyname">The propertyname.</param>
        /// <returns></returns>
        public override bool GetPropertyEnabled(string propertyname)
        {
            // Only the two level properties are enabled. Every other property of this section is
            // disabled and, below, read-only.
            return propertyname == nameof(this.MinLevelPercent)
                   || propertyname == nameof(this.MaxLevelPercent);
        }

        /// <summary>
        /// Gets if the specified property is readonly.
        /// </summary>
        /// <param name="propertyname">The propertyname.</param>
        /// <returns>True if the property is readonly.</returns>
        public override bool GetPropertyReadOnly(string propertyname)
        {
            return (propertyname == nameof(this.MinLevelPercent)
                    || propertyname == nameof(this.MaxLevelPercent))
                ? false
                : true;
        }

        /// <summary>
        /// Gets if the property has StandardValues.
        /// </summary>
        /// <param name="propertyname">The propertyname.</param>
        /// <returns>True if the property has StandardValues.</returns>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            return propertyname == nameof(this.MinLevelPercent) ||
                   propertyname == nameof(this.MaxLevelPercent);
        }

        /// <summary>
        /// Gets the standard values.
        /// </summary>
        /// <param name="propertyname">The propertyname.</param>
        /// <returns>The standard values.</returns>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(this.MinLevelPercent):
                    // Each picker offers only values that keep min strictly below max. With max at
                    // 80, min can be 0–79. With the default max of 255, all 0–100 entries are
                    // offered.
                    return this.levelsCollection.Where(x => x.SelectedValue < this.MaxLevelPercent);
                case nameof(this.MaxLevelPercent):
                    return this.levelsCollection.Where(x => x.SelectedValue > this.MinLevelPercent);

                default:
                    // Null matches GetPropertyHasStandardValues, which reports no list for any
                    // other property.
                    return null;
            }
        }

        /// <summary>
        /// Gets the connected properties name list.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        protected override string[] GetConnectedPropertiesNameList(string propertyName)
        {
            switch (propertyName)
            {
                case nameof(this.MinLevelPercent):
                    return new string[] { nameof(this.MaxLevelPercent) };
                case nameof(this.MaxLevelPercent):
                    return new string[] { nameof(this.MinLevelPercent) };
                default:
                    return base.GetConnectedPropertiesNameList(propertyName);
            }
        }

        /// <summary>
        /// Sets the is modified.
        /// </summary>
        protected override void SetIsModified()
        {
            // The modified flag is raised on the parent device, so the device-level IsModified is
            // what refreshes.
            this.parentDevice.RaisePropertyChanged(nameof(this.IsModified));
        }

        /// <summary>
        /// Validates the minimum level.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">
        /// </exception>
        private void ValidateMinLevel(int value)
        {
            // The setter accepts 0–254 even though the picker lists only 0–100. The upper bound
            // leaves room for a max of 255.
            if (value < 0 || value > 254)
            {
                throw new ArgumentException(Language.PropertyEditor.ErrorValueOutOfRange);
            }

            // Equality is rejected: min must be strictly less than max, so 50/50 throws.
            if (!(value < this.MaxLevelPercent))
            {
                throw new ArgumentException(Language.PropertyEditor.ErrorMinLevelGreterThanEqualMaxLevel);
            }
        }

        /// <summary>
        /// Validates the maximum level.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.ArgumentException">
        /// </exception>
        private void ValidateMaxLevel(int value)
        {
            // Together with the next check, the effective minimum for max is 1, because min cannot
            // go below 0.
            if (value < 0 || value > 255)
            {
                throw new ArgumentException(Language.PropertyEditor.ErrorValueOutOfRange);
            }

            if (!(value > this.MinLevelPercent))
            {
                throw new ArgumentException(Language.PropertyEditor.ErrorMaxLevelLessThanEqualMinLevel);
            }
        }

        /// <summary>
        /// Gets the levels collection.
        /// </summary>
        /// <returns></returns>
        private ObservableCollectionExtended<KeyValueSelectionPair> GetLevelsCollection()
        {
            var levelsCollection = new ObservableCollectionExtended<KeyValueSelectionPair>();
            // The range is inclusive, giving 101 entries displayed as "0 %" through "100 %".
            for (int i = 0; i <= 100; i++)
            {
                levelsCollection.Add(new KeyValueSelectionPair { SelectedValue = i, DisplayValue = $"{i} %" });
            }

            return levelsCollection;
        }

        public record BaseDimmerServices(ISchedulerService SchedulerService,
            INetworkService NetworkService,
            IDialogService DialogService);

    }
}
