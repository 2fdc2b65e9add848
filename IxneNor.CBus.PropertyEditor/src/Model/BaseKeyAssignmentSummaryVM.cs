/*
 * Base for key assignment summary view models. The constructor only writes trace entries on entry
 * and exit. Derived classes provide the command that manages the overview window.
 */
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Collections.Immutable;
using System.Reactive;
using ReactiveUI;

namespace IxneNor.CBus.PropertyEditor.Model;

public abstract class BaseKeyAssignmentSummaryVM : BaseCompositeVM
{


    protected BaseKeyAssignmentSummaryVM()
    {
        Log.Trace($"Entered {nameof(BaseKeyAssignmentSummaryVM)}");

        Log.Trace($"Exited {nameof(BaseKeyAssignmentSummaryVM)}");
    }

    #region Abstract Members
    public abstract ReactiveCommand<Unit, Unit> ManageKeyAssignmentOverviewWindow { get; }
    #endregion
}
