/*
 * Defines the service that holds the property editor objects and drives displaying, saving,
 * cancelling, removing and refreshing them, mostly through Task-returning methods. ChangesSaved is
 * a Reactive Subject, so subscribers receive each object pushed into it, and any holder of the
 * property can also push. The secondary-save members describe an extra save option: its
 * visibility, text and enablement are read-only, while its selected flag is settable and its
 * starting value is exposed separately.
 */
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DynamicData;

namespace IxneNor.CBus.PropertyEditor
{
    public interface IPropertyEditorService
    {
        /// <summary>
        /// This is a read-only DynamicData cache keyed by a string; the remove method likewise
        /// identifies its target by a string oid.
        /// </summary>
        public IObservableCache<IPropertyEditorObject, string> DataObjects { get; }

        public bool IsModified { get; set; }

        public bool IsBusy { get; set; }

        public Subject<IPropertyEditorObject> ChangesSaved { get; }

        public bool SecondarySaveIsVisible { get; }

        public string SecondarySaveText { get; }

        public bool SecondarySaveIsEnabled { get; }

        public bool SecondarySaveIsSelected { get; set; }

        public bool SecondarySaveIsSelectedInitialValue { get; }

        public string DeviceName { get; set; }

        public bool IsDeviceNameEditable { get; set; }

        public Task ClearObjectsAsync(PropertyEditorSaveArgs args);

        /// <summary>
        /// This takes the same arguments as ClearObjectsAsync but runs synchronously, for callers
        /// that cannot await.
        /// </summary>
        public void ClearObjects(PropertyEditorSaveArgs args);

        public Task DisplayAdditionalObjectAsync(PropertyEditorDisplayArgs args);

        /// <summary>
        /// Objects can be chosen by OID, by device and channel index pair, by unit address alone,
        /// or by full display arguments.
        /// </summary>
        public Task DisplayMultipleObjectsAsync(IEnumerable<string> oids, PropertyEditorDisplayArgs args);

        public Task DisplayMultipleObjectsAsync(IEnumerable<(int DeviceIndex, int ChannelIndex)> indexes, PropertyEditorDisplayArgs args);

        public Task DisplayMultipleObjectsAsync(IEnumerable<int> unitaddresses, PropertyEditorDisplayArgs args);

        public Task DisplayMultipleObjectsAsync(IEnumerable<PropertyEditorDisplayArgs> args);

        public Task DisplaySingleObjectAsync(PropertyEditorDisplayArgs args);

        public Task RemoveSingleObjectAsync(string oid, PropertyEditorSaveArgs args);

        public Task SaveChangesAsync(PropertyEditorSaveArgs args);

        /// <summary>
        /// This overload saves one object, while the one above takes only the arguments and no
        /// object.
        /// </summary>
        public Task SaveChangesAsync(IPropertyEditorObject obj, PropertyEditorSaveArgs args);

        public Task CancelChangesAsync();

        public Task CancelChangesAsync(IPropertyEditorObject obj);

        public Task UpdateObjects();

        public Task UpdateObject(int unitAddress);

        /// <summary>
        /// The event's type is the delegate declared just below, so each handler receives one
        /// property editor object.
        /// </summary>
        public event DeploymentQueueHandler DeploymentQueueJobComplete;

        /// <summary>
        /// The delegate is declared inside the interface, so outside code names it as
        /// IPropertyEditorService.DeploymentQueueHandler.
        /// </summary>
        public delegate void DeploymentQueueHandler(IPropertyEditorObject obj);
    }
}
