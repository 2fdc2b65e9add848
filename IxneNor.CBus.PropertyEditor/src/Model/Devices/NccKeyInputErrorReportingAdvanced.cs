/*
 * Adds a pair of over-temperature thresholds, a set level and a clear level, to the common
 * error-reporting advanced section. Each is chosen from a fixed dropdown and stored as a hex PP
 * attribute, with 255 meaning disabled. The dropdowns are filtered so that clear stays below set.
 * The constructor also subscribes to both values so they stay consistent: disabling one disables
 * the other, and enabling one while the other is disabled places the other one degree away.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json.Serialization;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
	using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class NccKeyInputErrorReportingAdvanced : ErrorReportingCommonAdvanced
	{
		#region Fields

		private int _unitOverTemperatureSetThreshold;
		private int _unitOverTemperatureClearThreshold;

		private readonly ObservableCollectionExtended<KeyValueSelectionPair> _unitOverTemperatureSetThresholdList   = new();
		private readonly ObservableCollectionExtended<KeyValueSelectionPair> _unitOverTemperatureClearThresholdList = new();

		/// <summary>
		/// Disabled sentinel. It lies outside both temperature ranges, so it cannot be confused
		/// with a real setting.
		/// </summary>
		private readonly int _disabledLevel = 255;

		#endregion

		#region Constructor

		/// <summary>
		/// The lists are filled before the subscriptions are made. WhenAnyValue fires at once with
		/// the starting values 0 and 0. Neither value is 255, so nothing changes at that point.
		/// </summary>
		public NccKeyInputErrorReportingAdvanced(IPropertyEditorObject propertyEditorObject) : base(propertyEditorObject)
		{
			// The two keys are added to the base class's list of PP attribute names.
			errorReportingAdvancedSectionPpAttributesNames.AddRange(new[]
			{
				KnownPP.UnitOverTemperatureSetThreshold,
				KnownPP.UnitOverTemperatureClearThreshold
			});

			InitializeStandardValuesForProperties();
			OnPropertiesValueChanged();
		}

		#endregion

		#region NccKeyInputErrorReportingAdvanced

		[Browsable(true)]
		[Display(Name = nameof(PropertyEditor.UnitOverTemperatureSetThreshold), Description = nameof(PropertyEditor.UnitOverTemperatureSetThreshold), ResourceType = typeof(PropertyEditor), Order = 5)]
		[IxneNor.CBus.PropertyEditor.Editors.Info(typeof(IxneNor.CBus.Language.PropertyEditor),
            "UnitOverTemperatureSetThresholdTooltipMessage")]	
		[Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
		public int UnitOverTemperatureSetThreshold
		{
			get => _unitOverTemperatureSetThreshold;
			set
			{
				// The partner property is raised too, because its filtered dropdown depends on
				// this value.
				this.SetPropertyIfChanged(ref _unitOverTemperatureSetThreshold, value);
				this.RaisePropertyChanged(nameof(UnitOverTemperatureClearThreshold));
			}
		}

		[Browsable(true)]
		[Display(Name = nameof(PropertyEditor.UnitOverTemperatureClearThreshold), Description = nameof(PropertyEditor.UnitOverTemperatureClearThreshold), ResourceType = typeof(PropertyEditor), Order = 6)]
		[IxneNor.CBus.PropertyEditor.Editors.Info(typeof(IxneNor.CBus.Language.PropertyEditor),
			"UnitOverTemperatureClearThresholdTooltipMessage")]
		[Editor(typeof(CustomComboBoxPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
		public int UnitOverTemperatureClearThreshold
		{
			get => _unitOverTemperatureClearThreshold;
			set
			{
				// The Set threshold is raised after this change, because its dropdown is filtered
				// by this value.
				this.SetPropertyIfChanged(ref _unitOverTemperatureClearThreshold, value);
				this.RaisePropertyChanged(nameof(UnitOverTemperatureSetThreshold));
			}
		}

		#endregion

		#region Methods

		public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes,
													  IDictionary<string, string> customattributes,                       IDictionary<Int32, IDictionary<String, String>> daliattributes,
													  Boolean isInitializing = true, Boolean isCancel = false)
		{
			// Both keys are read with the indexer, so both must be present in ppattributes.
			base.InitialiseFromAttributes(attributes, ppattributes, customattributes,daliattributes,isInitializing,isCancel);

			IsInitialising = isInitializing;
			IsCancel       = isCancel;

			try
			{
				// Set is assigned before clear, and the subscriptions react to each assignment.
				// Stored values 32 and 2D (50 and 45) end as 50 and 45. A stored clear of FF also
				// forces set to 255.
				UnitOverTemperatureSetThreshold   = DataHelper.ConvertToInteger(ppattributes[KnownPP.UnitOverTemperatureSetThreshold],   16);
				UnitOverTemperatureClearThreshold = DataHelper.ConvertToInteger(ppattributes[KnownPP.UnitOverTemperatureClearThreshold], 16);
			}
			finally
			{
				IsInitialising = false;
				IsCancel       = false;
			}
		}

		public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> attributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<Int32, IDictionary<String, String>> daliattributes)
		{
			base.SerialiseAllAttributes(out attributes, out ppattributes, out customattributes, out daliattributes);

			// 255 is written out like any other value, so a disabled threshold survives a save and
			// reload.
			ppattributes[KnownPP.UnitOverTemperatureSetThreshold]   = DataHelper.ConvertToHexaDecimal(UnitOverTemperatureSetThreshold);
			ppattributes[KnownPP.UnitOverTemperatureClearThreshold] = DataHelper.ConvertToHexaDecimal(UnitOverTemperatureClearThreshold);
		}

		/// <summary>
		/// Both thresholds are edited only through the dropdown lists built below.
		/// </summary>
		public override bool GetPropertyHasStandardValues(string propertyname)
		{
			switch (propertyname)
			{
				case nameof(UnitOverTemperatureSetThreshold):
				case nameof(UnitOverTemperatureClearThreshold):
					return true;

				default:
					return base.GetPropertyHasStandardValues(propertyname);
			}
		}

		public override IEnumerable<object> GetStandardValuesForProperty(string propertyname)
		{
			IEnumerable<KeyValueSelectionPair> standardValuesList;

			switch (propertyname)
			{
				case nameof(UnitOverTemperatureSetThreshold):
                    // Unless clear is disabled, set must be above clear. For example, with clear
                    // at 45 the list is Disabled plus 46 to 80, since 255 is greater than 45.
                    if (UnitOverTemperatureClearThreshold != _disabledLevel)
                        standardValuesList = _unitOverTemperatureSetThresholdList.Where(item => item.SelectedValue > UnitOverTemperatureClearThreshold);
                    else
                        standardValuesList = _unitOverTemperatureSetThresholdList;
					break;

				case nameof(UnitOverTemperatureClearThreshold):
                    // The list is Disabled plus values below set. With set at 50 that is Disabled
                    // plus 0 to 49. With set at 255 it is the whole list.
                    standardValuesList = _unitOverTemperatureClearThresholdList.Where(item => item.SelectedValue == _disabledLevel || item.SelectedValue < UnitOverTemperatureSetThreshold);
					break;

				default:
					return base.GetStandardValuesForProperty(propertyname);
			}

			return standardValuesList;
		}

		/// <summary>
		/// Each list has 81 entries, starting with Disabled. The set range of 1 to 80 and the clear
		/// range of 0 to 79 are offset by one, so the value plus or minus 1 used below always lands
		/// inside the partner's list.
		/// </summary>
		private void InitializeStandardValuesForProperties()
		{
			// Initialize the list between 1°C and 80°C
			_unitOverTemperatureSetThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = _disabledLevel, DisplayValue = PropertyEditor.Disabled });
			for (var i = 1; i <= 80; i++)
				_unitOverTemperatureSetThresholdList.Add(new KeyValueSelectionPair() {SelectedValue = i, DisplayValue = $"{i} ℃", });
			
			// Initialize the list between 0°C and 79°C
			_unitOverTemperatureClearThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = _disabledLevel, DisplayValue = PropertyEditor.Disabled });
			for (var i = 0; i <= 79; i++)
				_unitOverTemperatureClearThresholdList.Add(new KeyValueSelectionPair() { SelectedValue = i, DisplayValue = $"{i} ℃"});
		}

		/// <summary>
		/// Example: set moves from Disabled to 60 while clear is disabled, so clear becomes 59. The
		/// clear subscription then sees that set is not disabled and stops there. Disabling set
		/// makes clear 255, and the echo from clear assigns set the 255 it already holds.
		/// </summary>
		private void OnPropertiesValueChanged()
		{
			this.WhenAnyValue(x => x.UnitOverTemperatureSetThreshold)
				.Subscribe(val =>
				{
                    //Ensure that if the maximum temperature is off (=disabled), the minimum temperature is turned off as well.
                    if (val == _disabledLevel)
                        UnitOverTemperatureClearThreshold = _disabledLevel;

                    else if (UnitOverTemperatureClearThreshold == _disabledLevel)
									UnitOverTemperatureClearThreshold = val - 1;
						});

			this.WhenAnyValue(x => x.UnitOverTemperatureClearThreshold)
				.Subscribe(val =>
				{
                    //Ensure that if the minimum temperature is off (=disabled), the maximum temperature is turned off as well.
                    if (val == _disabledLevel)
                        UnitOverTemperatureSetThreshold = _disabledLevel;

                    else if (UnitOverTemperatureSetThreshold == _disabledLevel)
									UnitOverTemperatureSetThreshold = val + 1;
						});
		}

		#endregion
	}
}
