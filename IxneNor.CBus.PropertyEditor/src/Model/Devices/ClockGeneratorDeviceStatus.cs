/*
 * Holds one read-only clock status, as text, for the property grid's status category.
 * GetPropertyReadOnly keeps it read-only at runtime and defers every other property to the base
 * class.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
	using PropertyEditor = global::IxneNor.CBus.Language.PropertyEditor;

	public class ClockGeneratorDeviceStatus:CBusDeviceStatus,IClockGeneratorDeviceStatus
	{
		/// <summary>
		/// A string rather than a flag, so the displayed value is whatever text the setter
		/// receives.
		/// </summary>
		private string isclockactive;
		[Browsable(true)]
		[ReadOnly(true)]
		[Display(Name = "IsCbusClockActive", Description = "IsCbusClockActiveDescription", GroupName = "CategoryStatus", ResourceType = typeof(PropertyEditor), Order = 1)]
		public string IsClockActive
		{
			get { return isclockactive; }
			set { this.SetPropertyIfChanged(ref isclockactive, value); }
		}
		
		/// <summary>
		/// Only IsClockActive is forced read-only here; all other names use the base class's
		/// answer.
		/// </summary>
		public override bool GetPropertyReadOnly(string propertyname)
		{
			switch (propertyname)
			{
				case nameof(IsClockActive):
					return true;
				default:
					return base.GetPropertyReadOnly(propertyname);
			}
		}
	}
}
