/*
 * Holds a channel's remote on and remote off flags, both starting true and both always enabled in
 * the grid, with changes reported to the parent device.
 */
using ReactiveUI;
using IxneNor.CBus.PropertyEditor.Model;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
   [TypeConverter(typeof(ExpandableObjectConverter))]
   public class BaseChannelRemote : BasePropertyEditorObject
	{      
		protected int channelNumber;
		/// <summary>
		/// Set with an as cast, so it is null when the parent is not a BasePropertyEditorObject;
		/// SetIsModified dereferences it.
		/// </summary>
		protected BasePropertyEditorObject parentDevice;
		private  bool remoteOn = true;
		private bool remoteOff = true;

        public BaseChannelRemote(IPropertyEditorObject parentPEObject, int channelNo, bool isdimmer = false)
        {
            this.parentDevice = parentPEObject as BasePropertyEditorObject;
			this.channelNumber = channelNo;
        }
		protected virtual void InitializeRemoteOnOffAttributes()
        {
		}
		public bool RemoteOn

		{
			get { return this.remoteOn; }
			set
			{
				this.SetPropertyIfChanged(ref this.remoteOn, value);
				// Raised after SetPropertyIfChanged, so listeners are notified even when the value
				// did not change.
				this.RaisePropertyChanged("RemoteOn");
			}
		}

		public bool RemoteOff
		{
			get { return this.remoteOff; }
			set
			{
				this.SetPropertyIfChanged(ref this.remoteOff, value);
				// Same as RemoteOn: the notification is raised on every set.
				this.RaisePropertyChanged("RemoteOff");
			}
		}

		protected override void SetIsModified()
		{
			// The notification goes to the parent device, not to this object.
			this.parentDevice.RaisePropertyChanged("IsModified");
		}

		public override bool GetPropertyEnabled(string propertyname)
		{
			switch (propertyname)
			{
				case "RemoteOn":
				case "RemoteOff":
					return true;
			} 
			// Names other than RemoteOn and RemoteOff use the base rule.
			return base.GetPropertyEnabled(propertyname);
		}
		public override string ToString()
		{
			return string.Empty;
		}
	}
}
