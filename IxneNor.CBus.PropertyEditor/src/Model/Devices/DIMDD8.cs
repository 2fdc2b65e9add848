/*
 * Configures BaseDIMDDX for the eight-channel variant, which has the same four application slots
 * as the four-channel unit. The base class gets both counts and the services, and then the
 * constructor creates the eight channel objects. The category order and the default expansion
 * state are the same as for the four-channel model.
 */
using System.Collections.Generic;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.Language;
using IxneNor.CBus.Core;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
	using PropertyEditor = global::IxneNor.CBus.Language.PropertyEditor;

	public class DIMDD8 : BaseDIMDDX
	{
		private const int supportedChannel = 8;
		private const int supportedApplication = 4;

		#region Constructors
		/// <summary>
		/// Relies on the base constructor to resolve schedulerService before InitialiseChannels
		/// creates the eight channels with it.
		/// </summary>
		public DIMDD8(INetworkService? nsvc = null, IDialogService? dgsvc = null, ISchedulerService? schsvc = null)
			: base(supportedChannel, supportedApplication, nsvc, dgsvc, schsvc)
		{
			InitialiseChannels(supportedChannel, schedulerService);
		}

		#endregion

		#region Properties
		/// <summary>
		/// Returns localized category names in display order by reading each resource key. A key
		/// that is not found yields a null entry rather than an exception.
		/// </summary>
		public override IEnumerable<string> GetSortedCategoryList()
		{
			return new List<string>
			{
				PropertyEditor.ResourceManager.GetString("CategoryApplication"),
				PropertyEditor.ResourceManager.GetString("CategoryChannel"),
				PropertyEditor.ResourceManager.GetString("CategoryWarnBeforeOff"),
				PropertyEditor.ResourceManager.GetString("CategoryRemoteOnOff"),
				PropertyEditor.ResourceManager.GetString("CategoryErrorReporting"),
				PropertyEditor.ResourceManager.GetString("CategoryMeasurement"),
				PropertyEditor.ResourceManager.GetString("CategoryLogicGroups"),
				PropertyEditor.ResourceManager.GetString("CategoryGlobal"),
				PropertyEditor.ResourceManager.GetString("CategoryUnitIdentification"),
				PropertyEditor.ResourceManager.GetString("CategoryStatus"),
				PropertyEditor.ResourceManager.GetString("DeviceStatus"),
				PropertyEditor.ResourceManager.GetString("ChannelStatus")
			};
		}

		/// <summary>
		/// Application, Channel and DeviceStatus open expanded by default. Every other category,
		/// and a null name, starts collapsed.
		/// </summary>
		public override bool GetIsExpandedDefaultForCategory(string categoryname)
		{
			
			return (categoryname == PropertyEditor.CategoryApplication
			        || categoryname == PropertyEditor.CategoryChannel || categoryname == global::IxneNor.CBus.Language.PropertyEditor.DeviceStatus);
		}
		#endregion
	}
}
