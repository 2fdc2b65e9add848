/*
 * Builds one expandable section of a DALI object's property grid. It holds a DALI-to-C-Bus
 * application/group mapping, a warn-before-off time and level, and a nested advanced section. The
 * constructor wires a DaliObservableApplicationGroupMember to the network and application streams,
 * passes it the owning editor through BindIsModifiedTo, and fills the option lists for both
 * warn-before-off combo boxes. The grid overrides hide and lock the level while the time is zero
 * and hand the option lists to the editors. Two static methods copy values between the section and
 * a DaliLineObjectPropertyResponse, each handling its own fields first and then delegating the
 * advanced ones to ObjectPropertiesSectionAdvanced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using IxneNor.CBus.Core;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.Services;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.PropertyEditor.Model.Dali
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

    /// <summary>
    /// The expandable converter lets the grid show this section as a node with child rows. Because
    /// ToString returns an empty string, the node's own value cell shows no text.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ObjectPropertiesSection : BasePropertyEditorObject
    {
        private readonly DaliObservableApplicationGroupMember _observableApplicationGroup;
        /// <summary>
        /// Percentage options for the level combo, built in the constructor from
        /// EnumerableUtilities.Range(5, 75, 5).
        /// </summary>
        private readonly List<KeyValueSelectionPair> _wboLevelItems;
        /// <summary>
        /// Time options: value 0 means disabled, then 1 to 15 minutes, giving 16 entries in all.
        /// </summary>
        private readonly List<KeyValueSelectionPair> _wboTimeItems = new();
        /// <summary>
        /// The owning editor; the warn-before-off setters flag it as modified, and it is shared
        /// with the advanced section.
        /// </summary>
        private readonly IPropertyEditorObject _basePropertyEditor;
        private readonly ObjectPropertiesSectionAdvanced _advanced;
    
        private int _warnBeforeOffTime;
        private int _warnBeforeOffLevel;
        private readonly ObjectPropertiesConfig _objectPropertiesConfig;
    
        public ObjectPropertiesSection(
            IPropertyEditorObject propertyEditor,
            IObservable<Network> networkObservable,
            ReadOnlyObservableCollection<CbusObservableApplication> cbusObservableApplicationCollection,
            ObjectPropertiesServices objectPropertiesServices,
            ObjectPropertiesConfig? objectPropertiesConfig = null)
        {
            // With no config given, the defaults give the template "{0}" with index 0, so
            // DisplayName becomes "1".
            _objectPropertiesConfig = objectPropertiesConfig ?? new ObjectPropertiesConfig();
            _basePropertyEditor = propertyEditor;
            var config = new DaliObservableApplicationGroupMember.ApplicationGroupConfig
            {
                LoadGroupsIfNotLoadedByOwner = _objectPropertiesConfig.LoadGroupsIfNotLoadedByOwner,
            };
            _observableApplicationGroup = new DaliObservableApplicationGroupMember(networkObservable,
                                                                                   cbusObservableApplicationCollection.ToObservableChangeSet(),
                                                                                   objectPropertiesServices.SchedulerService,
                                                                                   objectPropertiesServices.NetworkService,
                                                                                   objectPropertiesServices.DialogService,
                                                                                   config);
            // Keeps the mapping tooltip in step with IsMemberIsEnabled, using the _Disabled text
            // variant while it is false.
            _observableApplicationGroup.WhenAnyValue(x => x.IsMemberIsEnabled)
                .Subscribe(x => _observableApplicationGroup.IsMemberToolTip =
                                x ? PropertyEditor.Dali_DisableDaliToCbusMapping
                    : PropertyEditor.Dali_DisableDaliToCbusMapping_Disabled);
            _observableApplicationGroup.BindIsModifiedTo(propertyEditor);
            DisplayName = _objectPropertiesConfig.DisplayName;
            _wboTimeItems.Add(new KeyValueSelectionPair { SelectedValue = 0, DisplayValue = PropertyEditor.WBOModeDisabled });
            // Starts at 1 because the 0 entry was added above with the disabled text; each entry's
            // label reads like "5 minutes".
            for (int i = 1; i < 16; i++)
                _wboTimeItems.Add(new KeyValueSelectionPair { SelectedValue = i, DisplayValue = $"{i} {PropertyEditor.Minutes.ToLower()}" });
            _wboLevelItems = ComboBoxItemsHelper.MakePercentageOptions(EnumerableUtilities.Range(5, 75, 5));
    
            // Created last so that it receives the same owning editor and group member as this
            // section.
            _advanced = new ObjectPropertiesSectionAdvanced(
                _basePropertyEditor,
                _observableApplicationGroup,
                _objectPropertiesConfig.IsLogicSectionVisible
            );
        }
    
        [Display(Name = nameof(PropertyEditor.Dali_GroupMapping),
                 Description = nameof(PropertyEditor.Dali_GroupMappingDescription),
                 ResourceType = typeof(PropertyEditor),
                 Order = 1)]
        [Editor(typeof(ObservableApplicationGroupMemberCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public DaliObservableApplicationGroupMember ObservableApplicationGroup => _observableApplicationGroup;
    
        [Display(Name = nameof(PropertyEditor.WarnBeforeOffTime),
                 Description = nameof(PropertyEditor.WarnBeforeOffTimeDescription),
                 ResourceType = typeof(PropertyEditor),
                 Order = 2)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int WarnBeforeOffTime
        {
            get => _warnBeforeOffTime;
            set
            {
                // The editor is marked modified on every assignment, even when the value is
                // unchanged, and this includes assignments made by
                // InitialiseToObjectPropertiesSection.
                _basePropertyEditor.IsModified = true;
                this.SetPropertyIfChanged(ref _warnBeforeOffTime, value);
                
                // The read-only and visibility state of WarnBeforeOffLevel depend on this value,
                // so the grid is told to re-query that row.
                this.RaisePropertyChanged(nameof(WarnBeforeOffLevel));
            }
        }
        
        [Display(Name = nameof(PropertyEditor.WarnBeforeOffLevel),
                 Description = nameof(PropertyEditor.WarnBeforeOffLevelDescription),
                 ResourceType = typeof(PropertyEditor),
                 Order = 3)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int WarnBeforeOffLevel
        {
            get => _warnBeforeOffLevel;
            set
            {
                _basePropertyEditor.IsModified = true;
                // The incoming value passes through DaliLevelHelper before it is stored, so the
                // stored level can differ from what was assigned.
                value = DaliLevelHelper.CbusLevelToNormalisedCbusLevel(value, true);
                this.SetPropertyIfChanged(ref _warnBeforeOffLevel, value);
            }
        }
        
        [Display(Name = nameof(PropertyEditor.Advanced), Description = nameof(PropertyEditor.Advanced),
                 ResourceType = typeof(PropertyEditor), Order = 3)]
        [Browsable(true), IsExpanded(false)]
        public ObjectPropertiesSectionAdvanced Advanced => _advanced;
        
        public override string ToString() => string.Empty;
        
        /// <summary>
        /// While the warn-before-off time is 0 (disabled), the level cannot be edited.
        /// </summary>
        public override bool GetPropertyReadOnly(string propertyname) => propertyname switch
        {
            nameof(WarnBeforeOffLevel) => WarnBeforeOffTime == 0,
            _ => base.GetPropertyReadOnly(propertyname)
        };
        
        /// <summary>
        /// Advanced is shown if the config enables the logic section or the advanced section
        /// reports fade support. The level row is hidden while the time is 0.
        /// </summary>
        public override bool GetPropertyVisibility(string propertyname) => propertyname switch
        {
            nameof(Advanced) => _objectPropertiesConfig.IsLogicSectionVisible || Advanced.IsDaliFadeSupported,
            nameof(WarnBeforeOffLevel) => WarnBeforeOffTime != 0,
            _ => base.GetPropertyVisibility(propertyname)
        };
        
        public override bool GetPropertyHasStandardValues(string propertyname) => propertyname switch
        {
            nameof(WarnBeforeOffTime) => true,
            nameof(WarnBeforeOffLevel) => true,
            _ => base.GetPropertyHasStandardValues(propertyname)
        };
    
        /// <summary>
        /// Both warn properties use combo editors, and these lists supply their choices.
        /// </summary>
        public override IEnumerable<object> GetStandardValuesForProperty(string propertyname) => propertyname switch
        {
            nameof(WarnBeforeOffTime) => _wboTimeItems,
            nameof(WarnBeforeOffLevel) => _wboLevelItems,
            _ => base.GetStandardValuesForProperty(propertyname)
        };
        
        /// <summary>
        /// Bundles the three services that the constructor passes on to the group member.
        /// </summary>
        public record ObjectPropertiesServices(ISchedulerService SchedulerService,
                                               INetworkService NetworkService,
                                               IDialogService DialogService);
    
        /// <summary>
        /// The explicit parameterless constructor applies these defaults only for new(). A
        /// default(ObjectPropertiesConfig) bypasses it and leaves IndexedDisplayName null and every
        /// flag false.
        /// </summary>
        public readonly record struct ObjectPropertiesConfig
        {
            public ObjectPropertiesConfig()
            {
                IndexedDisplayName = "{0}";
                Index = 0;
                ApplyIndexedFormat = true;
                IsLogicSectionVisible = true;
                LoadGroupsIfNotLoadedByOwner = false;
            }
            
            public string IndexedDisplayName { get; init; }
            public int Index { get; init; }
            public bool ApplyIndexedFormat { get; init; }
            public bool IsLogicSectionVisible { get; init; }
            /// <summary>
            /// For example, the template "Output {0}" with Index 2 yields "Output 3". With
            /// ApplyIndexedFormat false, the template is returned unformatted.
            /// </summary>
            public string DisplayName => ApplyIndexedFormat ? string.Format(IndexedDisplayName, Index + 1) : IndexedDisplayName;
            public bool LoadGroupsIfNotLoadedByOwner { get; init; }
        }
        
        public static void SerialiseToDaliLineObjectProperties(ObjectPropertiesSection objSection, DaliLineObjectPropertyResponse objProp)
        {
            // The group member holds a one-based application index, while the response holds a
            // zero-based one. A member value of 1 is written as 0, and the initialise method adds
            // 1 back.
            objProp.ApplicationIndex = objSection.ObservableApplicationGroup.ApplicationIndex - 1;
            objProp.GroupAddress = objSection.ObservableApplicationGroup.SelectedGroupAddress;
            // The response's DisableDaliToCbus flag is taken from the member's IsMember value.
            objProp.DisableDaliToCbus = objSection.ObservableApplicationGroup.IsMember;
    
            objProp.WarnBeforeOffTime = objSection.WarnBeforeOffTime;
            objProp.WarnBeforeOffLevel = objSection.WarnBeforeOffLevel;
            
            // The advanced fields are written into the same response object after this section's
            // own fields.
            ObjectPropertiesSectionAdvanced.SerialiseToDaliLineObjectProperties(objSection.Advanced, objProp);
        }
    
        public static void InitialiseToObjectPropertiesSection(
            DaliLineObjectPropertyResponse objProp,
            ObjectPropertiesSection objSection,
            ConfigVersion config)
        {
            // Converts the zero-based index from the response back into the member's one-based
            // form.
            objSection.ObservableApplicationGroup.ApplicationIndex = objProp.ApplicationIndex + 1;
            objSection.ObservableApplicationGroup.SelectedGroupAddress = objProp.GroupAddress;
            // A null flag in the response is treated as false.
            objSection.ObservableApplicationGroup.IsMember = objProp.DisableDaliToCbus.GetValueOrDefault();
            
            // These go through the public setters, so the owning editor is flagged as modified and
            // the level is normalised on load.
            objSection.WarnBeforeOffTime = objProp.WarnBeforeOffTime;
            objSection.WarnBeforeOffLevel = objProp.WarnBeforeOffLevel;
            
            // The advanced section is filled last, and it also receives the config version.
            ObjectPropertiesSectionAdvanced.InitialiseToObjectPropertiesSection(objProp, objSection.Advanced, config);
        }
    }
}
