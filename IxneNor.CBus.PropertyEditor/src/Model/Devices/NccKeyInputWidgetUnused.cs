namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using IxneNor.CBus.Core;

    /// <summary>
    /// It represents the NCC Key widget whose bucket value is grouped together with last function value byte.
    /// Either bucket value or last byte usage is unknown atm.
    /// </summary>
    /// <seealso cref="BaseNccKeyInputWidget" />
    public class NccKeyInputWidgetUnused : BaseNccKeyInputWidget
    {
        public override NccKeyInputWidgetType ClassWidgetType => NccKeyInputWidgetType.Unused;

        /// <summary>
        /// Only Unused is offered, so the key function cannot be changed to anything else. A new
        /// collection is built on every call.
        /// </summary>
        public override ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType> ValidKeyFunctions
            => new ReadOnlyCollection<NccKeyInputWidgetCustomFunctionType>(new[] { NccKeyInputWidgetCustomFunctionType.Unused });

        /// <summary>
        /// Initializes a new instance of the <see cref="NccKeyInputWidgetUnused"/> class.
        /// </summary>
        /// <param name="widgetIndex">Index of the widget.</param>
        /// <param name="parentObject">The parent object.</param>
        public NccKeyInputWidgetUnused(int widgetIndex, BasePropertyEditorObject parentObject)
            : base(widgetIndex, parentObject)
        {
        }

        /// <summary>
        /// Default bucket for this slot. InitializeFromWidget loads it before taking settings from
        /// the old widget, so any value the old widget does not carry comes from here.
        /// </summary>
        protected override void PopulateBucketWithDefault() => InitialWidgetPropertyStructBucket = new[] { 255, 0x08, 0x2C, 1, 0, 0, 255, 2, 0, 255, 255, 255, 255, 255 };

        /// <summary>
        /// Initialises from bucket.
        /// </summary>
        /// <param name="bucket">The bucket.</param>
        public override void InitialiseFromBucket(int[] bucket) => base.InitialiseFromBucket(bucket);

        public override void InitializeFromWidget(BaseNccKeyInputWidget oldWidget)
        {
            // Reset to the default bucket first. The base copy from the old widget then overwrites
            // what it carries, and serialising last makes the bucket match the final state.
            this.InitialiseFromBucket(this.InitialWidgetPropertyStructBucket);
            base.InitializeFromWidget(oldWidget);
            this.SerialiseToBucket();
        }

        /// <summary>
        /// Serialises the current setting.
        /// </summary>
        /// <returns> The NCC widget structure.</returns>
        public override int[] SerialiseToBucket() => base.SerialiseToBucket();

        public override bool GetPropertyVisibility(string propertyname)
        {
            switch (propertyname)
            {
                // Both are hidden because Unused is the only valid key function, so neither value
                // can be chosen for this slot.
                case "KeyFunction":
                case "RestoreLevel":
                    return false;
            }

            return base.GetPropertyVisibility(propertyname);
        }

        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            return base.GetPropertyHasStandardValues(propertyname);
        }

        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            return base.GetStandardValuesForProperty(propertyname);
        }
    }
}
