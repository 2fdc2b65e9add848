/*
 * Holds two read-only status values for the property grid's status category: the clock state as a
 * string and the burden state as a bool. Both setters go through SetPropertyIfChanged with their
 * backing field. GetPropertyReadOnly reports both properties as read-only and passes every other
 * name to the base class.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
	using PropertyEditor = global::IxneNor.CBus.Language.PropertyEditor;

	public class ClockGeneratorAndBurdenDeviceStatus:CBusDeviceStatus,IClockGeneratorDeviceStatus,IBurdenDeviceStatus
	{
		/// <summary>
		/// Kept as text rather than a bool, so whatever string is assigned is what the grid shows.
		/// </summary>
		private string isclockactive;
		/// <summary>
		/// Order 1 places the clock entry before the burden entry, which has Order 2, within
		/// CategoryStatus.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[Display(Name = "IsCbusClockActive", Description = "IsCbusClockActiveDescription", GroupName = "CategoryStatus", ResourceType = typeof(PropertyEditor), Order = 1)]
		public string IsClockActive
		{
			get { return isclockactive; }
			set { this.SetPropertyIfChanged(ref isclockactive, value); }
		}
		private bool isburdenactive;
		[Browsable(true)]
		[ReadOnly(true)]
		[Display(Name = "IsCbusBurdenActive", Description = "IsCbusBurdenActiveDescription", GroupName = "CategoryStatus", ResourceType = typeof(PropertyEditor), Order = 2)]
		public bool IsBurdenActive
		{
			get { return isburdenactive; }
			set { this.SetPropertyIfChanged(ref isburdenactive, value); }
		}
		
		/// <summary>
		/// Repeats the ReadOnly attribute at runtime for both status properties; any other name
		/// falls through to the base rule.
		/// </summary>
		public override bool GetPropertyReadOnly(string propertyname)
		{
			switch (propertyname)
			{
				case nameof(IsClockActive):
				case nameof(IsBurdenActive):
					return true;
				default:
					return base.GetPropertyReadOnly(propertyname);
			}
		}
	}
}
