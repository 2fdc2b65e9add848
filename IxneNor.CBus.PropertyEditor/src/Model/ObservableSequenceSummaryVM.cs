/*
 * Sequence summary view model for a key input device. It shows how many sequences have at least
 * one item and offers a command that opens the sequence manager at the first sequence. The count
 * and the command both depend on the shared data source given to the constructor and are disposed
 * with the model.
 */
using Splat;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace IxneNor.CBus.PropertyEditor.Model
{
  public class ObservableSequenceSummaryVM : BaseSequenceSummaryVM
  {
    private readonly ObservableAsPropertyHelper<int> _usedSequencesHelper;
    private readonly ReactiveCommand<Unit, Unit> _manageSequencesWindow;

    private readonly NccKeyInputSequencesDataSource _sequencesDataSource;
    private readonly IObservable<IxneNor.CBus.Models.Network> _networkObservable;
    private readonly IObservable<DynamicData.IChangeSet<CbusObservableApplication>> _applicationsChangeSet;
    private readonly ISchedulerService _schedulerService;

    public ObservableSequenceSummaryVM(
      ValidatableDevice parentDevice,
      NccKeyInputSequencesDataSource sequencesDataSource,
      IObservable<IxneNor.CBus.Models.Network> networkObservable,
      IObservable<DynamicData.IChangeSet<CbusObservableApplication>> applicationsChangeSet) : base(parentDevice)
    {
      Log.Trace("Entered ObservableSequenceSummaryVM");

      _schedulerService = Splat.Locator.Current.GetService<ISchedulerService>();
      _sequencesDataSource = sequencesDataSource;
      _networkObservable = networkObservable;
      _applicationsChangeSet = applicationsChangeSet;

      _manageSequencesWindow = ReactiveCommand.CreateFromTask(ShowSequenceManagerWindow).DisposeWith(_modelDisposable);

      // Calculate the Number of Sequences in use
      _usedSequencesHelper = _sequencesDataSource!.WhenAnyValue(x => x.SequenceCollection.Sequences)
        .Select(x => x.Count(a => a.SequenceItems.Any()))
        .ToProperty(this, nameof(UsedSequences), scheduler: _schedulerService.Dispatcher)
        .DisposeWith(_modelDisposable);
      Log.Trace("Exited ObservableSequenceSummaryVM");
    }

    /// <summary>
    /// Falls back to 0 if the helper is missing.
    /// </summary>
    public override int UsedSequences => _usedSequencesHelper?.Value ?? 0;

    public override ReactiveCommand<Unit, Unit> ManageSequencesWindow => _manageSequencesWindow;

    async private Task ShowSequenceManagerWindow()
    {

      // Always opens at the first sequence, whatever sequence is selected elsewhere.
      var args = new NccKeyInputSequenceManagerWindowArgs(_parentDevice, _sequencesDataSource, _networkObservable, _applicationsChangeSet, 0);//0 represents the first index

      var window = new SecondaryWindowArgs(SecondaryWindow.NccKeyInputSequenceManager, args);

      var result = await Interactions.DisplaySecondaryWindow.Handle(window).ToAsyncReply();

      // Only a sequence-manager output triggers the change notification. Any other result is
      // ignored.
      if (result is NccKeyInputSequenceManagerWindowOutput typedResult)
      {
        this.RaisePropertyChanged(nameof(ManageSequencesWindow));
      }
    }

  }
}
