/*
 * Scene summary view model that exposes the latest scene-label view model pushed by an observable.
 */
using Splat;
using System;
using ReactiveUI;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model
{
#nullable enable
  public class ObservableSceneSummaryVm : BaseSceneSummaryVM
  {

    private readonly BasePropertyEditorObject parentDevice;

    private readonly ObservableAsPropertyHelper<BaseSceneLabelVM?>? scenesObservableHelper;

    public ObservableSceneSummaryVm(BasePropertyEditorObject parentPEObject, IObservable<BaseSceneLabelVM?> scenesObservable)
    {
      parentDevice = parentPEObject;

      var scheduler = Splat.Locator.Current.GetService<ISchedulerService>();

      // Values are delivered on the dispatcher. SceneVM stays null until the first one arrives.
      scenesObservableHelper = scenesObservable.ToProperty(this, x => x.SceneVM, scheduler: scheduler.Dispatcher);
    }

    public override BaseSceneLabelVM? SceneVM => scenesObservableHelper?.Value;
  }
}
