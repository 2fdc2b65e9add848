/*
 * Represents one project-side DALI device as a row in a reconcile tree, with nested child rows and
 * a highlight flag. A row is built empty or by copying from a DaliDeviceRowModel.
 */
using DynamicData.Binding;

using ReactiveUI;

namespace IxneNor.CBus.Commission.ViewModels {

    public class DaliFiftyReconcileProjectDeviceRowModel : ValidatableViewModel {

        #region Fields

        private bool ishighlighted = false;
        private IObservableCollection<DaliFiftyReconcileProjectDeviceRowModel> children = new ObservableCollectionExtended<DaliFiftyReconcileProjectDeviceRowModel>();

        #endregion Fields

        #region Properties

        public virtual bool IsEditable => false;

        /// <summary>
        /// The nullable ids stay null on rows built with the parameterless constructor.
        /// </summary>
        public int? ObjectId { get; set; }

        public int? ShortAddress { get; set; }

        /// <summary>
        /// Only IsHighlighted and Children raise change notifications; the plain auto-properties do
        /// not, so later edits to them are not pushed to bindings.
        /// </summary>
        public bool IsHighlighted {
            get => this.ishighlighted;
            set => this.RaiseAndSetIfChanged(ref this.ishighlighted, value);
        }

        public IObservableCollection<DaliFiftyReconcileProjectDeviceRowModel> Children {
            get => this.children;
            set => this.RaiseAndSetIfChanged(ref this.children, value);
        }

        public string DeviceType { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public int? DeviceIndex { get; set; }

        public int? ChannelIndex { get; set; }

        #endregion Properties

        public DaliFiftyReconcileProjectDeviceRowModel() { }

        public DaliFiftyReconcileProjectDeviceRowModel(DaliDeviceRowModel device) {
            this.ObjectId = device.ObjectId;
            this.ShortAddress = device.ShortAddress;
            // The source's UnitType is stored as DeviceType.
            this.DeviceType = device.UnitType;
            this.Name = device.Name;
            this.DeviceIndex = device.DeviceIndex;
            this.ChannelIndex = device.ChannelIndex;
        }

    }

}
