/*
 * Abstract contract for a scene label view model. A subclass provides the selected scene index and
 * row, the rows, the scene in use, the available applications, the parent device and a network
 * stream, and implements NotifyUpdatedSceneLabel. No constructor here calls TrackProperties.
 */
using System.Collections.ObjectModel;
using DynamicData.Binding;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.PropertyEditor.Model;

public abstract class BaseSceneLabelVM : BaseCompositeVM
{
    public abstract int SelectedSceneIndex { get; set; }
    public abstract string SceneUsed { get; set; }
    public abstract SceneLabelRowModel SelectedSceneRow { get; }
    public abstract ReadOnlyObservableCollection<SceneLabelRowModel> SceneRowsCollection { get; }
    public abstract ObservableCollectionExtended<Models.Application> AvailableApplications { get; }
    public abstract BaseNccKeyInputDevice ParentDevice { get; }
    public abstract IObservable<Models.Network> NetworkObservable { get; }
    public abstract void NotifyUpdatedSceneLabel();
}
