/*
 * Represents one row of a checkable, expandable tree of network objects, holding its addresses,
 * names and a set of tag values. Each notifying property goes through ReactiveUI's
 * RaiseAndSetIfChanged, so bound views hear about a value only when it actually changes.
 * DisplayName is built on every read from either the group fields or the device, channel and
 * sub-channel fields, and the four name setters raise a DisplayName change so views read it again.
 * Children holds nested items of the same type, which forms the tree.
 */
using DynamicData.Binding;
using ReactiveUI;
using System.Text;

namespace IxneNor.CBus.Commission.ViewModels;

public class ObjectListItemModel : ValidatableViewModel, ICheckableItemModel
{
    private string applicationname;
    private int applicationaddress;
    private string groupname;
    private int? groupaddress;
    private string channelname;
    private int? channelid;
    private string subchannelname;
    private int? subchannelid;
    private int networkaddress;
    private string devicename;
    private int? deviceid;
    private string networkname;
    private IObservableCollection<ObjectListItemModel> children;
    private bool ischecked;
    private bool isexpanded;
    private bool isloading;
    private bool ischeckable;
    public string OID { get; set; }


    public int NetworkAddress
    {
        get => networkaddress;
        set => this.RaiseAndSetIfChanged(ref networkaddress, value);
    }

    public string NetworkName
    {
        get => networkname;
        set => this.RaiseAndSetIfChanged(ref networkname, value);
    }

    public string ApplicationName
    {
        get => applicationname;
        set => this.RaiseAndSetIfChanged(ref applicationname, value);
    }

    public int ApplicationAddress
    {
        get => applicationaddress;
        set => this.RaiseAndSetIfChanged(ref applicationaddress, value);
    }

    /// <summary>
    /// Has no backing field. GetDisplayName rebuilds it on every read, so a view refreshes it only
    /// when a change notification for DisplayName is raised.
    /// </summary>
    public string DisplayName
    {
        get => GetDisplayName();
    }

    public string GroupName
    {
        get => groupname;
        set
        {
            // Raised after the new name is stored, so a view that re-reads DisplayName in response
            // already sees the new value.
            this.RaiseAndSetIfChanged(ref groupname, value);
            this.RaisePropertyChanged(nameof(DisplayName));
        }
    }

    public int? GroupAddress
    {
        get => groupaddress;
        set => this.RaiseAndSetIfChanged(ref groupaddress, value);
    }

    public string DeviceName
    {
        get => devicename;
        set
        {
            this.RaiseAndSetIfChanged(ref devicename, value);
            this.RaisePropertyChanged(nameof(DisplayName));
        }
    }

    public int? DeviceId
    {
        get => deviceid;
        set => this.RaiseAndSetIfChanged(ref deviceid, value);
    }

    public string ChannelName
    {
        get => channelname;
        set
        {
            this.RaiseAndSetIfChanged(ref channelname, value);
            this.RaisePropertyChanged(nameof(DisplayName));
        }
    }

    public int? ChannelId
    {
        get => channelid;
        set => this.RaiseAndSetIfChanged(ref channelid, value);
    }

    public string SubChannelName
    {
        get => subchannelname;
        set
        {
            this.RaiseAndSetIfChanged(ref subchannelname, value);
            this.RaisePropertyChanged(nameof(DisplayName));
        }
    }

    public int? SubChannelId
    {
        get => subchannelid;
        set => this.RaiseAndSetIfChanged(ref subchannelid, value);
    }

    public IObservableCollection<ObjectListItemModel> Children
    {
        get => children;
        set => this.RaiseAndSetIfChanged(ref children, value);
    }

    public bool IsExpanded
    {
        get => isexpanded;
        set => this.RaiseAndSetIfChanged(ref isexpanded, value);
    }

    public bool IsLoading
    {
        get => isloading;
        set => this.RaiseAndSetIfChanged(ref isloading, value);
    }

    public bool IsChecked
    {
        get => ischecked;
        set => this.RaiseAndSetIfChanged(ref ischecked, value);
    }

    public bool IsCheckable
    {
        get => ischeckable;
        set => this.RaiseAndSetIfChanged(ref ischeckable, value);
    }

    public string SuffixTag { get; set; }
    public long DatatypeTag { get; set; }
    public string GroupaddressTag { get; set; }
    public long TimeoutperiodTag { get; set; }
    public long PollintervalTag { get; set; }
    public long DurationtesttimeoutTag { get; set; }
    public bool HighpriologTag { get; set; }
    public string DatahexTag { get; set; }
    public long LightsourcelifeTag { get; set; }
    public bool LogTag { get; set; }
    public string CommentTag { get; set; }
    /// <summary>
    /// The getter is internal, so code outside this assembly can set ExportTag but cannot read it.
    /// </summary>
    public bool ExportTag { internal get; set; }
    public string AddressTag { get; set; }
    public string[] Tags { get; set; }
    public object ErrorparamsTag { get; set; }

    /// <summary>
    /// A new item starts with an empty child collection and is unchecked but checkable. It is also
    /// expanded, so it shows as an open node with nothing beneath it.
    /// </summary>
    public ObjectListItemModel()
    {
        Children = new ObservableCollectionExtended<ObjectListItemModel>();
        IsChecked = false;
        IsCheckable = true;
        IsExpanded = true;
        IsLoading = false;
    }

    /// <summary>
    /// A set GroupAddress picks the group form; otherwise the device path form is used. For
    /// example, GroupAddress 5 with GroupName "Lights" gives "Lights". With no group address,
    /// DeviceName "Dev", ChannelName "Ch1", SubChannelId 2 and SubChannelName "A" give "Dev/Ch1/A".
    /// A null name appends nothing, so a missing DeviceName yields "/Ch1".
    /// </summary>
    private string GetDisplayName()
    {
        StringBuilder name = new StringBuilder();

        if (GroupAddress.HasValue)
        {
            name.Append(GroupName);
        }
        else
        {
            name.Append(DeviceName);
            name.Append("/");
            name.Append(ChannelName);
            if (SubChannelId != null)
            {
                name.Append("/");
                name.Append(SubChannelName);
            }
        }

        // Trim removes only surrounding whitespace. Separators left behind by empty names stay in
        // the result.
        return name.ToString().Trim();
    }

    /// <summary>
    /// Writes the backing field directly, so unlike the IsChecked setter it raises no change
    /// notification. Bound views keep showing the old checked state until something else makes them
    /// refresh.
    /// </summary>
    public void UpdateIsChecked(bool value)
    {
        ischecked = value;
    }
}
