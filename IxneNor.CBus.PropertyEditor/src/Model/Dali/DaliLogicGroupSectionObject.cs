/*
 * Presents one logic group entry to a property grid: a selectable application group, a
 * restore-to-previous-level flag and a restore level picked from a list of percentage options.
 * Both setters mark the owning editor as modified. The grid works out what to show through the
 * standard-values and visibility overrides. A subscription to the selected group address raises
 * change notifications, so the grid asks for visibility again whenever the group changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using ReactiveUI;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData;
using PropertyEditorResource = IxneNor.CBus.Language.PropertyEditor;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Editors;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model.Dali
{
	/// <summary>
	/// ExpandableObjectConverter lets the property grid show this object as an expandable node with
	/// its properties nested beneath it.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class DaliLogicGroupSectionObject : BasePropertyEditorObject, IIndexedDisplayNameSupported
	{
		#region fields
		private int _restoreLevel;
		private bool _restoreToPreviousLevel;
		private CbusObservableApplicationGroup _logicObservableGroup;
		private readonly List<KeyValueSelectionPair> _restoreLevelItems;
        /// <summary>
        /// The owning editor, whose IsModified flag the setters raise.
        /// </summary>
        private IPropertyEditorObject _basePropertyEditor;
		#endregion

		#region ctor

		/// <summary>
		/// The index is zero-based and appears one-based in the display name, so index 0 reads as
		/// logic group 1.
		/// </summary>
		public DaliLogicGroupSectionObject(int index, IPropertyEditorObject propertyEditor, IObservable<Network> networkObservable, IObservable<IChangeSet<CbusObservableApplication>> applications, ISchedulerService scrvsc, INetworkService ntwrksvc, IDialogService dgsvc)
        {
            _basePropertyEditor = propertyEditor;
            DisplayName = string.Format(PropertyEditorResource.Logic_LogicGroup, index + 1);
            // The group is created with LoadGroupsIfNotLoadedByOwner set to false, so this object
            // asks it not to load groups on its own.
            LogicObservableGroup = new CbusObservableApplicationGroup(networkObservable, applications, scrvsc,ntwrksvc,dgsvc, new CbusObservableApplicationGroup.ApplicationGroupConfig {LoadGroupsIfNotLoadedByOwner = false});
			// WhenAnyValue also emits the current address at once, so the first visibility refresh
			// happens during construction.
			this.WhenAnyValue(x => x.LogicObservableGroup.SelectedGroupAddress)
			.Subscribe(UpdateRestoreToPreviousLevelVisibility);
				
			_restoreLevelItems = ComboBoxItemsHelper.MakeDefaultPercentageOptions();
		}
		#endregion

		#region properties

		/// <summary>
		/// Logic group of the logic group section
		/// </summary>
		[Display(Name = "Group", Description = "Logic_LogicGroupDescription", ResourceType = typeof(PropertyEditorResource), Order = 1)]
		[Editor(typeof(ObservableApplicationGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
		public CbusObservableApplicationGroup LogicObservableGroup
		{
			get => _logicObservableGroup;
			set => this.SetPropertyIfChanged(ref _logicObservableGroup, value);
		}

		/// <summary>
		/// Gets or set the restore to previous level option
		/// </summary>
		[Display(Name = "LogicGroup_RestoreToPreviousLevel", Description = "LogicGroup_RestoreToPreviousLevelDescription", ResourceType = typeof(PropertyEditorResource), Order = 2)]
		public bool RestoreToPreviousLevel
		{
			get => _restoreToPreviousLevel;
            set
			{
                // IsModified is set before the value is compared, so assigning the value the
                // property already holds still marks the editor as modified.
                _basePropertyEditor.IsModified = true;
                this.SetPropertyIfChanged(ref _restoreToPreviousLevel, value);
                // RestoreLevel's visibility depends on this flag, so the grid must be told to
                // query it again.
                this.RaisePropertyChanged(nameof(RestoreLevel));
			}
		}

		/// <summary>
		/// Gets or set the restore level option
		/// </summary>
		[Display(Name = "LogicGroup_RestoreLevel", Description = "LogicGroup_RestoreLevelDescription", ResourceType = typeof(PropertyEditorResource), Order = 3)]
        [Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public int RestoreLevel
		{
			get => _restoreLevel;
			set {
                // As with the flag, even an unchanged value marks the owning editor as modified.
                _basePropertyEditor.IsModified = true;
                this.SetPropertyIfChanged(ref _restoreLevel, value); }
		}

		#endregion

		#region methods

		/// <summary>
		/// Get the displayname for the given item index
		/// </summary>
		public string ToDisplayName(string displayNameCore, int itemIndex)
			=> string.Format(PropertyEditorResource.Logic_LogicGroup, itemIndex + 1);


        /// <summary>
        /// Get the string reperesentation of the object
        /// </summary>
        public override string ToString() => string.Empty;

		/// <summary>
		/// Gets if the given property has standard values
		/// </summary>
		public override bool GetPropertyHasStandardValues(string propertyname)
		{
			switch (propertyname)
			{
				// Returning true makes the grid show RestoreLevel as a choice from
				// GetStandardValuesForProperty instead of free input.
				case nameof(RestoreLevel):
					return true;
				default:
					return base.GetPropertyHasStandardValues(propertyname);
			}
		}

		/// <summary>
		/// Gets the possible values for the given property name
		/// </summary>
		public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
		{
			switch (propertyname)
			{
				case nameof(RestoreLevel):
					// The same list built in the constructor is returned on every call.
					return _restoreLevelItems;
				default:
					return base.GetStandardValuesForProperty(propertyname);
			}
		}

		/// <summary>
		/// Gets the visibility of the given property
		/// </summary>
		public override bool GetPropertyVisibility(string propertyname)
		{
            switch (propertyname)
            {
                case nameof(RestoreToPreviousLevel):
                    // The flag is shown for every selected group address except 255.
                    return LogicObservableGroup.SelectedGroupAddress != 255;
                case nameof(RestoreLevel):
                    // Example: with address 255 both properties are hidden; with any other address
                    // and the flag set to true, only the flag is shown.
                    return  (!RestoreToPreviousLevel) && GetPropertyVisibility(nameof(RestoreToPreviousLevel));
                default:
                    return base.GetPropertyVisibility(propertyname);
            }
        }

        #endregion

        /// <summary>
        /// The address argument is not used; the method only makes the grid query the visibility of
        /// both properties again.
        /// </summary>
        private void UpdateRestoreToPreviousLevelVisibility(int groupAddress)
        {
            this.RaisePropertyChanged(nameof(RestoreToPreviousLevel));
            this.RaisePropertyChanged(nameof(RestoreLevel));
        }
    }
}
