/*
 * Base for a view model that holds one lamp profile view model and one dimming-curve view model.
 * The constructor passes only those two property names to TrackProperties, and leaves out
 * IsNetworkDevice and ChannelDimmingMode.
 */
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model;

public abstract class BaseLampProvieAndDimmingCurveVM : BaseCompositeVM
{
    #region Abstract Members
    public abstract BaseLampProfileVM LampProfileViewModel { get; set; }
    public abstract BaseDimmingCurveVM DimmingCurveViewModel { get; set; }
    public abstract bool IsNetworkDevice { get; set; }
    public abstract int ChannelDimmingMode {get; set;}
    #endregion

    protected BaseLampProvieAndDimmingCurveVM()
    {
        // Initialisation
        TrackProperties(new[]
        {
            nameof(LampProfileViewModel),
            nameof(DimmingCurveViewModel),
        });
    }
}
