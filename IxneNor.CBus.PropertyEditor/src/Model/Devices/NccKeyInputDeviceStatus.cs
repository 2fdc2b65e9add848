/*
 * Status view for a key-input device, showing its voltage, humidity and temperature as read-only
 * values in the status category. Each setter raises a change notification only when the value
 * actually differs.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Editors;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
	using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

	public class NccKeyInputDeviceStatus : CBusDeviceStatus
	{
		/// <summary>
		/// The Voltage override declares its own Display attributes, so the property appears in
		/// this class's status category with order 4.
		/// </summary>
		private double voltage = 0;

		[Browsable(true)]
		[ReadOnly(true)]
		[Display(Name = nameof(PropertyEditor.CBusVoltage), Description = nameof(PropertyEditor.VoltageDescription), GroupName = nameof(PropertyEditor.CategoryStatus), ResourceType = typeof(PropertyEditor), Order = 4)]
		public override double Voltage
		{
			get => voltage;
			set => this.SetPropertyIfChanged(ref voltage, value);
		}

		/// <summary>
		/// Humidity and temperature are held as text and both start as "0".
		/// </summary>
		private string unitHumidity = "0";
		[Browsable(true)]
		[ReadOnly(true)]
		[Display(Name = nameof(PropertyEditor.UnitHumidity), GroupName = nameof(PropertyEditor.CategoryStatus),
				 Description = nameof(PropertyEditor.UnitHumidity),
				 ResourceType = typeof(PropertyEditor),
				 Order        = 9)]
		public string UnitHumidity
		{
			get => unitHumidity;
			set => this.SetPropertyIfChanged(ref unitHumidity, value);
		}

		private string unitTemperature = "0";
		[Browsable(true)]
		[ReadOnly(true)]
		[Display(Name = nameof(PropertyEditor.UnitTemperature), GroupName = nameof(PropertyEditor.CategoryStatus),
				 Description = nameof(PropertyEditor.UnitTemperature),
				 ResourceType = typeof(PropertyEditor),
				 Order        = 9)]
		[IxneNor.CBus.PropertyEditor.Editors.Info(typeof(IxneNor.CBus.Language.PropertyEditor),
			"KeyInput_Status_TemperatureInfoMessage")]
		public string UnitTemperature
		{
			get => unitTemperature;
			set => this.SetPropertyIfChanged(ref unitTemperature, value);
		}

		/// <summary>
		/// The two unit readings are read-only no matter what the base class decides. Every other
		/// name defers to the base class.
		/// </summary>
		public override bool GetPropertyReadOnly(string propertyname)
		{
			switch (propertyname)
			{
				case nameof(UnitTemperature):
				case nameof(UnitHumidity):
					return true;

				default:
					return base.GetPropertyReadOnly(propertyname);
			}
		}

	}
}
