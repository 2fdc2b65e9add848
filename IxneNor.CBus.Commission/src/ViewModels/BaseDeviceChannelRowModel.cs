/*
 * A shared base for device-channel rows that holds a checkbox state plus device and channel
 * numbers, each raising change notification when it changes. Derived rows must provide the device
 * and channel names, and rows are read-only unless a subclass overrides IsEditable.
 */
using ReactiveUI;

namespace IxneNor.CBus.Commission.ViewModels
{
    public abstract class BaseDeviceChannelRowModel : ValidatableViewModel, ICheckableItemModel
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
        /// Both names are abstract, so each subclass decides where the text is stored and whether
        /// setting it raises notification.
        /// </summary>
        public abstract string DeviceName { get; set; }

        public abstract string ChannelName { get; set; }

        public virtual bool IsEditable => false;

        public BaseDeviceChannelRowModel()
        { }
    }
}
