/*
 * A base for emergency-lighting rows that holds a checkbox state plus device, channel and
 * subchannel numbers with change notification. It repeats BaseDeviceChannelRowModel's members
 * rather than inheriting from it, so a change to one class does not carry over to the other.
 * Subclasses supply the three names, and IsEditable stays false unless overridden.
 */
using ReactiveUI;

namespace IxneNor.CBus.Commission.ViewModels
{
    public abstract class BaseEELRowModel : ValidatableViewModel, ICheckableItemModel
    {
        private bool ischecked;
        public bool IsChecked {
            get => ischecked;
            set => this.RaiseAndSetIfChanged(ref ischecked, value);
        }

        private int deviceid;
        public int DeviceID {
            get => deviceid;
            set => this.RaiseAndSetIfChanged(ref deviceid, value);
        }

        private int channelid;
        public int ChannelID {
            get => channelid;
            set => this.RaiseAndSetIfChanged(ref channelid, value);
        }

        /// <summary>
        /// The subchannel number is what sets these rows apart from the device-channel rows, and
        /// SubChannelName below is its matching abstract name.
        /// </summary>
        private int subchannelid;
        public int SubChannelID {
            get => subchannelid;
            set => this.RaiseAndSetIfChanged(ref subchannelid, value);
        }

        public abstract string DeviceName { get; set; }

        public abstract string ChannelName { get; set; }

        public abstract string SubChannelName { get; set; }

        /// <summary>
        /// Rows are read-only by default, and only a subclass that overrides this property makes a
        /// row editable.
        /// </summary>
        public virtual bool IsEditable => false;

        public BaseEELRowModel()
        { }
    }
}
