/*
 * Holds the identity fields shared by device models shown in the property editor. Each setter goes
 * through RaiseAndSetIfChanged, so change notifications fire only when a value actually differs.
 * Attributes decide what the property grid shows, with text looked up from the PropertyEditor
 * resource type. Only FirmwareVersion is visible, and it is always read-only.
 */
using ReactiveUI;
using IxneNor.CBus.Language;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
  public class BaseDevice : BasePropertyEditorObject
  {
    #region Constructors
    public BaseDevice() : base()
    {
    }

    #endregion

    #region Properties
    private string devicetype;
    private string firmwareversion;
    private string name;
    private bool isnetworkdevice;
    private bool ismatchedprojectdevice;

    /// <summary>
    /// Hidden from the property grid, but its Display metadata still names resource keys for the
    /// short name, description and General category.
    /// </summary>
    [Browsable(false)]
    [Display(ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), ShortName = "DeviceType", Description = "DeviceTypeDescription", GroupName = "CategoryGeneral")]
    public string DeviceType
    {
      get => devicetype;
      set => this.RaiseAndSetIfChanged(ref devicetype, value);
    }

    /// <summary>
    /// This is the only visible property here, shown second in the unit identification category.
    /// ReadOnly(true) and the GetPropertyReadOnly override below both lock it against edits.
    /// </summary>
    [Browsable(true)]
    [ReadOnly(true)]
    [Display(ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), Name = "FirmwareVersion", Description = "FirmwareVersionDescription", GroupName = "CategoryUnitIdentification", Order = 2)]
    public string FirmwareVersion
    {
      get => firmwareversion;
      set => this.RaiseAndSetIfChanged(ref firmwareversion, value);
    }

    [Browsable(false)]
    [Display(ResourceType = typeof(IxneNor.CBus.Language.PropertyEditor), ShortName = "Name", Description = "NameDescription", GroupName = "CategoryGeneral")]
    public string Name
    {
      get => name;
      set => this.RaiseAndSetIfChanged(ref name, value);
    }

    /// <summary>
    /// IsNetworkDevice and IsMatchedProjectDevice are hidden flags with no Display metadata.
    /// </summary>
    [Browsable(false)]
    public bool IsNetworkDevice
    {
      get => isnetworkdevice;
      set => this.RaiseAndSetIfChanged(ref isnetworkdevice, value);
    }

    [Browsable(false)]
    public bool IsMatchedProjectDevice
    {
      get => ismatchedprojectdevice;
      set => this.RaiseAndSetIfChanged(ref ismatchedprojectdevice, value);
    }
    #endregion

    #region Property related

    /// <summary>
    /// Returns true for FirmwareVersion no matter what the base class says. Every other name falls
    /// through to the base rule, so a new read-only property needs its own case here.
    /// </summary>
    public override bool GetPropertyReadOnly(string propertyname)
    {
      switch (propertyname)
      {
        case nameof(FirmwareVersion):
          return true;
        default:
          return base.GetPropertyReadOnly(propertyname);
      }
    }
    #endregion



  }
}
