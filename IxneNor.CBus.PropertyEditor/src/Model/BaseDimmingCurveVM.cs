/*
 * Abstract base for dimming-curve view models. Its constructor passes the names CurveSelection and
 * SelectedDimmingCurve to the base class's TrackProperties. Derived classes supply the curve list,
 * the custom curve details and the selection values.
 */
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using DynamicData;
using DynamicData.Binding;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model;


public abstract class BaseDimmingCurveVM : BaseCompositeVM
{
    #region Abstract Members
    public abstract int CurveSelection { get; set; }
    public abstract NameBasedDimmingCurve SelectedDimmingCurve {get; set;}

    public abstract IObservableCollection<CustomDimmingCurveDetails> CustomCurveDetails { get; }

    public abstract ReadOnlyObservableCollection<NameBasedDimmingCurve> DimmingCurveList { get; }
    #endregion
    protected BaseDimmingCurveVM()
    {
        // Initialisation
        TrackProperties(new[]
        {
            nameof(CurveSelection),
            nameof(SelectedDimmingCurve),
        });
    }

    /// <summary>
    /// Derived classes decide how an edited custom curve entry at currentIndex is written back to
    /// their data.
    /// </summary>
    public abstract void UpdateDataSource(int currentIndex, CustomDimmingCurveDetails customDimmingCurveDetails);
}
