/*
 * Sequence-label view model for a key input device. It mirrors the data source's sequence labels
 * as a bindable list of display/value pairs, where each value is the label's position. It also
 * offers a command that opens the sequence manager window at the current selection. Subscriptions
 * and the command are disposed with the model through _modelDisposable.
 */
using Splat;
#nullable enable
using ActiproSoftware.Windows.Extensions;
using DynamicData;
using DynamicData.Binding;
using NLog;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace IxneNor.CBus.PropertyEditor.Model
{
  public class ObservableSequenceLabelVM : BaseSequenceLabelVM
  {
    private readonly ReactiveCommand<Unit, Unit> _manageSequencesWindow;

    private readonly NccKeyInputSequencesDataSource _sequencesDataSource;
    private readonly IObservable<Network> _networkObservable;
    private readonly IObservable<IChangeSet<CbusObservableApplication>> _applicationsChangeSet;
    private readonly ISchedulerService _schedulerService;
    private readonly ReadOnlyObservableCollection<KeyValueSelectionPair> _sequenceLabelsCollection;
    private int? _selectedSequenceIndex = default;

    public ObservableSequenceLabelVM(
      ValidatableDevice parentDevice,
      NccKeyInputSequencesDataSource sequencesDataSource,
      IObservable<Network> networkObservable,
      IObservable<IChangeSet<CbusObservableApplication>> applicationsChangeSet) : base(parentDevice)
    {
      Log.Trace("Entered ObservableSequenceLabelVM");

      _schedulerService = Splat.Locator.Current.GetService<ISchedulerService>();
      _sequencesDataSource = sequencesDataSource;
      _networkObservable = networkObservable;
      _applicationsChangeSet = applicationsChangeSet;

      // The command runs ShowSequenceManagerWindow and is disposed along with the model.
      _manageSequencesWindow = ReactiveCommand.CreateFromTask(ShowSequenceManagerWindow).DisposeWith(_modelDisposable);

      // Each label becomes a pair holding the label text and its index. For example, labels
      // ["A","B"] give (A,0) and (B,1). Bind fills the read-only collection, and Subscribe keeps
      // it in sync until disposal.
      _sequencesDataSource!.LabelsCollection
        .ToObservableChangeSet()
        .Transform((x, i) => new KeyValueSelectionPair()
        {
          DisplayValue = x,
          SelectedValue = i,
        }, true)
        .Bind(out _sequenceLabelsCollection)
        .Subscribe()
        .DisposeWith(_modelDisposable);
      Log.Trace("Exited ObservableSequenceLabelVM");
    }

    /// <summary>
    /// Null means no sequence is selected. The manager window treats null as index 0.
    /// </summary>
    public override int? SelectedSequenceIndex { get => _selectedSequenceIndex; set => this.RaiseAndSetIfChanged(ref _selectedSequenceIndex, value); }

    public override ReadOnlyObservableCollection<KeyValueSelectionPair> SequenceLabelsItemsSource => _sequenceLabelsCollection;

    public override ReactiveCommand<Unit, Unit> ManageSequencesWindow => _manageSequencesWindow;

    async private Task ShowSequenceManagerWindow()
    {

      // The window gets the parent device, the shared data source, and both streams, so edits
      // there act on the same data source.
      var args = new NccKeyInputSequenceManagerWindowArgs(_parentDevice, _sequencesDataSource, _networkObservable, _applicationsChangeSet, _selectedSequenceIndex ?? default);

      var window = new SecondaryWindowArgs(SecondaryWindow.NccKeyInputSequenceManager, args);

      // Waits until whatever handles the interaction replies.
      var result = await Interactions.DisplaySecondaryWindow.Handle(window).ToAsyncReply();

      // Only a sequence-manager output re-raises the command property. Any other result, including
      // none, leaves the view model untouched.
      if (result is NccKeyInputSequenceManagerWindowOutput typedResult)
      {
        this.RaisePropertyChanged(nameof(ManageSequencesWindow));
      }
    }

  }
}
