/*
 * Represents one DALI device found on the live network as a row in a reconcile tree, with child
 * rows of the same type and an on/off flag the UI can bind to. A row is built either empty or by
 * copying from a LiveDaliDevice.
 */
using DynamicData.Binding;

using ReactiveUI;

using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.ViewModels {

    public class DaliFiftyReconcileNetworkDeviceRowModel : ValidatableViewModel {

        #region Fields

        private bool isturnedon = false;
        private IObservableCollection<DaliFiftyReconcileNetworkDeviceRowModel> children = new ObservableCollectionExtended<DaliFiftyReconcileNetworkDeviceRowModel>();

        #endregion Fields

        #region Properties

        /// <summary>
        /// Always false here; subclasses can override it.
        /// </summary>
        public virtual bool IsEditable => false;

        public bool IsTurnedOn {
            get => this.isturnedon;
            set => this.RaiseAndSetIfChanged(ref this.isturnedon, value);
        }

        public IObservableCollection<DaliFiftyReconcileNetworkDeviceRowModel> Children {
            get => this.children;
            set => this.RaiseAndSetIfChanged(ref this.children, value);
        }

        /// <summary>
        /// -1 marks a row that was not filled from a live device; the copying constructor replaces
        /// it.
        /// </summary>
        public int ShortAddress { get; set; } = -1;

        public string DeviceType { get; set; } = string.Empty;

        #endregion Properties

        public DaliFiftyReconcileNetworkDeviceRowModel() { }

        public DaliFiftyReconcileNetworkDeviceRowModel(LiveDaliDevice livedevice) {
            this.ShortAddress = livedevice.ShortAddress;
            this.DeviceType = livedevice.DeviceType;
            // Every row copied from a live device starts switched off.
            this.IsTurnedOn = false;
        }

    }

}
