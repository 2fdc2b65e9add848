/*
 * Holds the advanced settings of one relay channel, which the property grid shows as an expandable
 * sub-object: channel level, restrike delay, power recovery, turn-on threshold and a nested logic
 * object. Every setter goes through SetPropertyIfChanged, so only real changes are recorded. The
 * three integer settings get their drop-down choices from GetStandardValuesForProperty, and
 * GetPropertyHasStandardValues must report the same three names.
 */
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class NCCAdvance : BasePropertyEditorObject
    {
        /// <summary>
        /// Defaults for a new instance: level and threshold start at 0, power recovery at -1, and
        /// restrike delay is off.
        /// </summary>
        private int channellevel = 0;
        private int powerrecovery = -1;
        private int turothreshold = 0;
        private bool restrikedelay = false;
        private NCCLogic logic;

        /// <summary>
        /// Both option lists are fetched once per instance during field initialisation. The same
        /// enumerables are then returned for every lookup.
        /// </summary>
        IEnumerable<KeyValueSelectionPair> powerrecoveryoptions = DeviceConstants.GetPowerRecoveryList();
        IEnumerable<KeyValueSelectionPair> percentagelist = DeviceConstants.GetPercentageList();


        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.ChannelLevel), Description = nameof(Language.PropertyEditor.ChannelLevel), ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int ChannelLevel
        {
            get => channellevel; set => this.SetPropertyIfChanged(ref channellevel, value);
        }

        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.RestrikeDelay), Description = nameof(Language.PropertyEditor.RestrikeDelay), ResourceType = typeof(Language.PropertyEditor), Order = 2)]
        public bool RestrikeDelay
        {
            get => restrikedelay; set => this.SetPropertyIfChanged(ref restrikedelay, value);
        }

         [Browsable(true)]
         
        [Display(Name = nameof(Language.PropertyEditor.PowerRecovery), Description = nameof(Language.PropertyEditor.PowerRecovery), ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int PowerRecovery
        {
            get => powerrecovery; set => this.SetPropertyIfChanged(ref powerrecovery, value);
        }

        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.TurnOnThreshold), Description = nameof(Language.PropertyEditor.TurnOnThreshold), ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int TurnOnThreshold
        {
            get => turothreshold; set => this.SetPropertyIfChanged(ref turothreshold, value);
        }

        /// <summary>
        /// Getter only: the grid can expand and edit the nested logic settings, but the object is
        /// created once in the constructor and never replaced.
        /// </summary>
        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.Logic), Description = nameof(Language.PropertyEditor.Logic), ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        public NCCLogic Logic
        {
            get => logic;
        }

        /// <summary>
        /// Returning an empty string keeps the collapsed row of this expandable object free of a
        /// type-name summary.
        /// </summary>
        public override string ToString() => string.Empty;

        /// <summary>
        /// Chooses the list by property name. ChannelLevel and TurnOnThreshold share the percentage
        /// list, PowerRecovery uses the power recovery list, and any other name falls back to the
        /// base class.
        /// </summary>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
        {
            if (propertyname == nameof(ChannelLevel))
            {
                return percentagelist;
            }
            else if (propertyname == nameof(PowerRecovery))
            {
                return powerrecoveryoptions;
            }
            else if (propertyname == nameof(TurnOnThreshold))
            {
                return percentagelist;
            }
            else
                return base.GetStandardValuesForProperty(propertyname);
        }

        public NCCAdvance()
        {
            logic = new NCCLogic();            
        }

        /// <summary>
        /// Returns true for the same three names that GetStandardValuesForProperty answers, or for
        /// whatever the base class reports. Adding another list-backed property means updating both
        /// methods.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyname)
        {
            return base.GetPropertyHasStandardValues(propertyname) ||
                    propertyname == nameof(ChannelLevel) || propertyname == nameof(PowerRecovery) || propertyname == nameof(TurnOnThreshold);
        }
    }
}
