/*
 * Sets up a 16-channel device model for the property editor. The constructor passes the channel
 * count and an application count of 4 to BaseRELDN along with the optional services, then
 * initialises the channels with the same count. The two overrides give the property grid its
 * category order and say which categories start expanded.
 */
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;
using System.Collections.Generic;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;


public class RELDN16A : BaseRELDN
{
    private const int supportedChannel = 16;
    private const int supportedApplication = 4;    
    /// <summary>
    /// All three services default to null, so the device can be built without any of them, and they
    /// are passed straight to the base constructor.
    /// </summary>
    public RELDN16A(INetworkService nsvc = null, IDialogService dgsvc = null, ISchedulerService schsvc = null) : base(supportedChannel, supportedApplication, nsvc, dgsvc, schsvc)
    {
        // This runs after the base constructor has finished, and it uses the same count of 16 that
        // the base received.
        InitialiseChannels(supportedChannel, schedulerService);
    }
    /// <summary>
    /// A new list is built on each call, and its order sets the category order.
    /// ResourceManager.GetString with no culture argument looks up each name in the current UI
    /// culture.
    /// </summary>
    public override IEnumerable<string> GetSortedCategoryList() => new List<string>()
        {
            Language.PropertyEditor.ResourceManager.GetString("CategoryApplication"),
            Language.PropertyEditor.ResourceManager.GetString("CategoryChannel"),              
            Language.PropertyEditor.ResourceManager.GetString("CategoryInterlockChannels"),
            Language.PropertyEditor.ResourceManager.GetString("CategoryWarnBeforeOff"),
            Language.PropertyEditor.ResourceManager.GetString("CategoryRemoteOnOff"),
            Language.PropertyEditor.ResourceManager.GetString("CategoryErrorReporting"),
            Language.PropertyEditor.ResourceManager.GetString("CategoryMeasurement"),       
            Language.PropertyEditor.ResourceManager.GetString("CategoryLogicGroups"),
            Language.PropertyEditor.ResourceManager.GetString("CategoryGlobal"),
            Language.PropertyEditor.ResourceManager.GetString("CategoryUnitIdentification"),
            Language.PropertyEditor.ResourceManager.GetString("CategoryStatus")
        };
    /// <summary>
    /// Only the Application and Channel categories start expanded. Any other name returns false.
    /// </summary>
    public override bool GetIsExpandedDefaultForCategory(string categoryname) => categoryname switch
        {
            var x when x == Language.PropertyEditor.CategoryApplication => true,
            var x when x == Language.PropertyEditor.CategoryChannel => true,
            _ => false,
        };
}
