/*
 * Abstract base for a sequence-label view model tied to one device: subclasses supply the
 * selectable sequence labels, the selected index and the command that opens the sequence manager.
 */
using ReactiveUI;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using System.Collections.ObjectModel;
using System.Reactive;

namespace IxneNor.CBus.PropertyEditor.Model;

public abstract class BaseSequenceLabelVM : BaseCompositeVM
{
 protected ValidatableDevice _parentDevice;

 public abstract int? SelectedSequenceIndex { get; set; }
 public abstract ReadOnlyObservableCollection<KeyValueSelectionPair> SequenceLabelsItemsSource { get; }
 public abstract ReactiveCommand<Unit, Unit> ManageSequencesWindow { get; }

 protected BaseSequenceLabelVM(ValidatableDevice parentDevice) {
  Log.Trace("Entered BaseSequenceLabelVM");
  _parentDevice = parentDevice;
  // Tracking ManageSequencesWindow lets a change notification for it set IsModified on an editor
  // bound through BindIsModifiedTo, unless that editor is still initialising.
  TrackProperties(nameof(ManageSequencesWindow));
  Log.Trace("Exited BaseSequenceLabelVM");
 }
}
