/*
 * Groups the relay channel's logic settings, a boolean type flag and four integer logic group
 * values, into one object. The property grid shows it expanded inside the advanced settings. Each
 * property goes through SetPropertyIfChanged, so only real changes raise notifications, and custom
 * editors supply the type and group pickers.
 */
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class NCCLogic : BasePropertyEditorObject
    {
        /// <summary>
        /// The type flag starts false. The four group values start at the int default of 0 until
        /// they are set.
        /// </summary>
        private bool logictype = false;
        private int logicgroup;
        private int logicgroup2;
        private int logicgroup3;
        private int logicgroup4;

        [Browsable(true)]

        [Display(Name = nameof(Language.PropertyEditor.Type), Description = nameof(Language.PropertyEditor.Type), ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        [Editor(typeof(NCCRelayLogicTypeEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public bool LogicType
        {
            get => logictype; set => this.SetPropertyIfChanged(ref logictype, value);
        }

        /// <summary>
        /// The four group properties share the same group editor and differ only in their backing
        /// field and display order, 2 to 5.
        /// </summary>
        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.LogicGroup1), Description = nameof(Language.PropertyEditor.LogicGroup1), ResourceType = typeof(Language.PropertyEditor), Order = 2)]
        [Editor(typeof(NCCRelayLogicGroupEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int LogicGroup1
        {
            get => logicgroup; set => this.SetPropertyIfChanged(ref logicgroup, value);
        }

        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.LogicGroup2), Description = nameof(Language.PropertyEditor.LogicGroup2), ResourceType = typeof(Language.PropertyEditor), Order = 3)]
        [Editor(typeof(NCCRelayLogicGroupEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int LogicGroup2
        {
            get => logicgroup2; set => this.SetPropertyIfChanged(ref logicgroup2, value);
        }

        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.LogicGroup3), Description = nameof(Language.PropertyEditor.LogicGroup3), ResourceType = typeof(Language.PropertyEditor), Order = 4)]
        [Editor(typeof(NCCRelayLogicGroupEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int LogicGroup3
        {
            get => logicgroup3; set => this.SetPropertyIfChanged(ref logicgroup3, value);
        }

        [Browsable(true)]
        
        [Display(Name = nameof(Language.PropertyEditor.LogicGroup4), Description = nameof(Language.PropertyEditor.LogicGroup4), ResourceType = typeof(Language.PropertyEditor), Order = 5)]
        [Editor(typeof(NCCRelayLogicGroupEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int LogicGroup4
        {
            get => logicgroup4; set => this.SetPropertyIfChanged(ref logicgroup4, value);
        }

        /// <summary>
        /// Empty text, so the collapsed expandable row shows no summary.
        /// </summary>
        public override string ToString() => string.Empty;

        /// <summary>
        /// Parameterless, so NCCAdvance can create it with every value at its default.
        /// </summary>
        public NCCLogic()
        { }
    }
}
