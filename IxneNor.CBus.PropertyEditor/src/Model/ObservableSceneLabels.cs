/*
 * Scene-label view model for a key input device, built over a shared read-only collection of scene
 * rows. It maps the selected index to a row and keeps a live count, as text, of rows that have
 * scene items. Each count change is also announced on the parent's GlobalSection. The network
 * stream and application list are passed through to consumers unchanged.
 */
using Splat;
#nullable enable
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using ActiproSoftware.Windows.Controls.Grids;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.CBus;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model
{
  /// <summary>
  /// The copy constructor reuses the same sources, so linked instances see the same rows. Their
  /// selection is separate and starts at index 0.
  /// </summary>
  public class ObservableSceneLabels : BaseSceneLabelVM
  {
    private readonly IObservable<Network> networkObservable;

    private readonly ReadOnlyObservableCollection<SceneLabelRowModel> sceneRows;
    private readonly BaseNccKeyInputDevice parentDevice;

    private readonly ObservableAsPropertyHelper<SceneLabelRowModel?> selectedSceneRowHelper;
    private readonly ObservableCollectionExtended<Application> applications;

    private string? sceneUsed;
    private int selectedSceneIndex = 0;


    public ObservableSceneLabels(BaseNccKeyInputDevice parentPEObject,
      IObservable<Network> networkObservable,
      ReadOnlyObservableCollection<SceneLabelRowModel> sceneRowsDataSource,
      ObservableCollectionExtended<Application> applicationOptionsObservable)
    {
      this.parentDevice = parentPEObject;
      this.networkObservable = networkObservable;
      this.applications = applicationOptionsObservable;
      // This must be assigned before the pipelines below, because they read it through
      // SceneRowsCollection.
      this.sceneRows = sceneRowsDataSource;

      var scheduler = Splat.Locator.Current.GetService<ISchedulerService>();

      // The index is zero-based and row Index is one-based. For example, SelectedSceneIndex 0
      // picks the row whose Index is 1, and no match gives null. This reruns only when the index
      // changes, not when rows change.
      selectedSceneRowHelper = this
        .WhenAnyValue(x => x.SelectedSceneIndex)
        .Select(x => SceneRowsCollection.Where(y => y.Index == x + 1).FirstOrDefault())
        .ToProperty(this, x => x.SelectedSceneRow);

      // Watches each row's SceneItems, throttling refreshes to 50 ms, and counts rows with at
      // least one item. The count is pushed on the dispatcher only when it changes. For example,
      // if 3 of 8 rows have items, SceneUsed becomes "3".
      this.SceneRowsCollection
        .ToObservableChangeSet()
        .AutoRefresh(row => row.SceneItems, propertyChangeThrottle: TimeSpan.FromMilliseconds(50))
        .QueryWhenChanged(x => x.Where(s => s.SceneItems.Any()))
        .Select(x => x.Count())
        .DistinctUntilChanged()
        .ObserveOn(scheduler.Dispatcher)
        .Subscribe(x =>
        {
          SceneUsed = x.ToString();
          // The parent's GlobalSection is re-raised so views bound to it pick up the new count.
          parentDevice.RaisePropertyChanged(nameof(parentDevice.GlobalSection));
        });
    }

    public ObservableSceneLabels(ObservableSceneLabels linked) : this(linked.ParentDevice, linked.networkObservable, linked.SceneRowsCollection, linked.AvailableApplications)
    {

    }

    public override IObservable<Network> NetworkObservable => networkObservable;

    public override BaseNccKeyInputDevice ParentDevice => parentDevice;

    public override SceneLabelRowModel? SelectedSceneRow => selectedSceneRowHelper.Value;

    public override ReadOnlyObservableCollection<SceneLabelRowModel> SceneRowsCollection => sceneRows;

    public override ObservableCollectionExtended<Application> AvailableApplications => applications;

    public override int SelectedSceneIndex { get => selectedSceneIndex; set => this.RaiseAndSetIfChanged(ref selectedSceneIndex, value); }

    public override string? SceneUsed { get => sceneUsed; set => this.RaiseAndSetIfChanged(ref sceneUsed, value); }

    /// <summary>
    /// Editing a label marks the parent as changed by raising IsModified. The null-conditional does
    /// nothing when there is no parent.
    /// </summary>
    public override void NotifyUpdatedSceneLabel()
    {
      parentDevice?.RaisePropertyChanged(nameof(parentDevice.IsModified));
    }
  }
}
