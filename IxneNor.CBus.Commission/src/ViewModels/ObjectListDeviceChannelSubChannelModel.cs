/*
 * Tree node for a device sub-channel. It carries device, channel, sub-channel and test group
 * identifiers and names, a child collection of the same type, and the usual expand, loading and
 * checkbox flags. The read-only Line is derived from ChannelID through an
 * ObservableAsPropertyHelper and follows it whenever ChannelID changes. All setters notify except
 * UpdateIsChecked.
 */
using IxneNor.CBus.Models;
using ReactiveUI;
using DynamicData;
using DynamicData.Binding;
using Splat;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class ObjectListDeviceChannelSubChannelModel : ValidatableModel, ICheckableItemModel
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

        /// <summary>
        /// Backs Line and is assigned once in the constructor. Line has no setter and changes only
        /// when ChannelID does.
        /// </summary>
        private readonly ObservableAsPropertyHelper<string> linehelper;
        public string Line
        {
            get { return linehelper.Value; }
        }
        // ChannelName
        private string channelname;
        public string ChannelName { get => channelname; set => this.RaiseAndSetIfChanged(ref channelname, value); }

        //SubChannel ID
        private int subchannelid;
        public int SubChannelID
        {
            get { return subchannelid; }
            set
            {
                this.RaiseAndSetIfChanged(ref subchannelid, value);
            }
        }

        // SubChannelName
        private string subchannelname;
        public string SubChannelName { get => subchannelname; set => this.RaiseAndSetIfChanged(ref subchannelname, value); }

        //Test Group Address
        private int testgroupaddress;
        public int TestGroupAddress
        {
            get { return testgroupaddress; }
            set
            {
                this.RaiseAndSetIfChanged(ref testgroupaddress, value);
            }
        }

        // TestGroupName
        private string testgroupname;
        public string TestGroupName { get => testgroupname; set => this.RaiseAndSetIfChanged(ref testgroupname, value); }


        // Children
        private IObservableCollection<ObjectListDeviceChannelSubChannelModel> children;
        public IObservableCollection<ObjectListDeviceChannelSubChannelModel> Children { get => children; set => this.RaiseAndSetIfChanged(ref children, value); }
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
        /// Line is wired up first, so it has a value before anything reads it. The other defaults
        /// follow and match those of the other checkable item models.
        /// </summary>
        public ObjectListDeviceChannelSubChannelModel()
        {
            // Maps ChannelID to one letter of "ABCD" by position: 0 gives "A" and 2 gives "C".
            // ChannelID must be 0 to 3 for Substring to return a letter. The initial ChannelID of
            // 0 makes Line "A" straight away.
            linehelper = this.WhenAnyValue(x => x.ChannelID, c => "ABCD".Substring(c, 1)).ToProperty(this, x => x.Line);

            Children = new ObservableCollectionExtended<ObjectListDeviceChannelSubChannelModel>();
            IsChecked = false;
            IsCheckable = true;
            IsExpanded = true;
            IsLoading = false;
        }

        /// <summary>
        /// Sets the check state without notification, as in the other checkable item models, so
        /// bound views are not told of the change.
        /// </summary>
        public void UpdateIsChecked(bool value)
        {
            ischecked = value;
        }
    }
}
