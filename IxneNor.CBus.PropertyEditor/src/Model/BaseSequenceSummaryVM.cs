/*
 * Abstract base for a sequence-summary view model tied to one device, exposing the count of used
 * sequences and a command that opens the sequence manager.
 */
using ReactiveUI;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Reactive;

namespace IxneNor.CBus.PropertyEditor.Model;

public abstract class BaseSequenceSummaryVM : BaseCompositeVM {
 protected ValidatableDevice _parentDevice;
 public abstract int UsedSequences { get; }
 public abstract ReactiveCommand<Unit, Unit> ManageSequencesWindow { get; }

 protected BaseSequenceSummaryVM(ValidatableDevice parentDevice) {
  Log.Trace("Entered BaseSequenceSummaryVM");
  _parentDevice = parentDevice;
  // As in the label base, a change notification for ManageSequencesWindow feeds MaybeModified.
  TrackProperties(nameof(ManageSequencesWindow));
  Log.Trace("Exited BaseSequenceSummaryVM");
 }
}
