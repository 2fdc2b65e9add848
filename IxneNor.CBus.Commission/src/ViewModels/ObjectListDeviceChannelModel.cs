/*
 * Tree node for a device and channel pair, holding their numeric IDs and names, a child collection
 * of the same type, and expand, loading and checkbox flags. All setters notify through
 * RaiseAndSetIfChanged except UpdateIsChecked. A new node starts with an empty child list and is
 * expanded, checkable, unchecked and not loading.
 */
using IxneNor.CBus.Models;
using ReactiveUI;
using DynamicData;
using DynamicData.Binding;
using Splat;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class ObjectListDeviceChannelModel : ValidatableModel, ICheckableItemModel
    {
        //Device ID
        private int deviceid;
        public int DeviceID
        {
            get { return deviceid; }
            set
            {
                this.RaiseAndSetIfChanged(ref deviceid, value);
            }
        }

        // DeviceName
        private string devicename;
        public string DeviceName { get => devicename; set => this.RaiseAndSetIfChanged(ref devicename, value); }

        //Channel ID
        private int channelid;
        public int ChannelID
        {
            get { return channelid; }
            set
            {
                this.RaiseAndSetIfChanged(ref channelid, value);
            }
        }

        // ChannelName
        private string channelname;
        public string ChannelName { get => channelname; set => this.RaiseAndSetIfChanged(ref channelname, value); }

        // Children
        private IObservableCollection<ObjectListDeviceChannelModel> children;
        public IObservableCollection<ObjectListDeviceChannelModel> Children { get => children; set => this.RaiseAndSetIfChanged(ref children, value); }
        // IsExpanded
        private bool isexpanded;
        public bool IsExpanded { get => isexpanded; set => this.RaiseAndSetIfChanged(ref isexpanded, value); }
        // IsLoading
        private bool isloading;
        public bool IsLoading { get => isloading; set => this.RaiseAndSetIfChanged(ref isloading, value); }
        // IsCheckable
        private bool ischeckable;
        public bool IsCheckable { get => ischeckable; set => this.RaiseAndSetIfChanged(ref ischeckable, value); }
        // IsChecked
        private bool ischecked;
        public bool IsChecked { get => ischecked; set => this.RaiseAndSetIfChanged(ref ischecked, value); }

        /// <summary>
        /// Defaults are applied through the notifying setters, so change notifications fire here as
        /// well; at this point nothing outside has subscribed.
        /// </summary>
        public ObjectListDeviceChannelModel()
        {
            Children = new ObservableCollectionExtended<ObjectListDeviceChannelModel>();
            IsChecked = false;
            IsCheckable = true;
            IsExpanded = true;
            IsLoading = false;
        }

        /// <summary>
        /// Sets the check state without raising a change notification. Bindings keep showing the
        /// old value until some other notification refreshes them.
        /// </summary>
        public void UpdateIsChecked(bool value)
        {
            ischecked = value;
        }
    }
}
