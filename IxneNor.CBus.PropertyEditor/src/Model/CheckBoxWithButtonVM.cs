/*
 * Abstract view model for a row that pairs a check box with a button, where a click runs an
 * asynchronous action that the derived class supplies. The constructor takes each service from its
 * argument, or from the Splat locator when that argument is null. When the edited object is a
 * CBusDevice, it copies the device's network and unit addresses and keeps them in step through
 * subscriptions observed on the scheduler service's dispatcher. Derived classes implement
 * ButtonClickActionHandler and set ButtonText.
 */
using Splat;
using System;
using System.Reactive;
using System.Reactive.Linq;

using ReactiveUI;

using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

using static IxneNor.CBus.PropertyEditor.Model.Devices.CBusDevice;

namespace IxneNor.CBus.PropertyEditor.Model
{
    public abstract class CheckBoxWithButtonVM : BaseCompositeVM
    {
        protected INetworkService networkService = null;
        protected ILiveNetworkService liveNetworkService = null;
        protected IDeviceService deviceService = null;
        protected IDialogService dialogService = null;
        /// <summary>
        /// Null when the edited object is not a BasePropertyEditorObject, because it is obtained
        /// with an as cast.
        /// </summary>
        protected BasePropertyEditorObject propertyEditorObject;

        private int networkAddress;
        private int unitAddress;
        private bool checkbosischecked = false;
        private bool buttonenablestate;
        private string buttontext;

        public int NetworkAddress
        {
            get => networkAddress;
            set => this.RaiseAndSetIfChanged(ref networkAddress, value);
        }

        public int UnitAddress
        {
            get => unitAddress;
            set => this.RaiseAndSetIfChanged(ref unitAddress, value);
        }

        public bool CheckBoxIsChecked
        {
            get => checkbosischecked;
            set => this.RaiseAndSetIfChanged(ref checkbosischecked, value);
        }

        public bool ButtonEnableState
        {
            get => buttonenablestate;
            set => this.RaiseAndSetIfChanged(ref buttonenablestate, value);
        }

        public string ButtonText
        {
            get => buttontext;
            protected set => this.RaiseAndSetIfChanged(ref buttontext, value);
        }

        public ReactiveCommand<Unit, Unit> OnButtonClick { get; private set; }
        protected abstract System.Threading.Tasks.Task ButtonClickActionHandler();

        public CheckBoxWithButtonVM(IPropertyEditorObject peObject,
            INetworkService ntwrkSvc, ILiveNetworkService lvntwrkSvc, IDeviceService dvsvc, IDialogService dgsvc, ISchedulerService srsvc)
        {
            networkService = ntwrkSvc ?? Splat.Locator.Current.GetService<INetworkService>();
            liveNetworkService = lvntwrkSvc ?? Splat.Locator.Current.GetService<ILiveNetworkService>();
            dialogService = dgsvc ?? Splat.Locator.Current.GetService<IDialogService>();
            deviceService = dvsvc ?? Splat.Locator.Current.GetService<IDeviceService>();

            propertyEditorObject = peObject as BasePropertyEditorObject;
            CBusDevice cbDevice = peObject as CBusDevice;

            // The scheduler argument has no locator fallback and is used only inside this branch,
            // so it must be non-null whenever peObject is a CBusDevice.
            if (null != cbDevice)
            {
                NetworkAddress = cbDevice.NetworkAddress;
                UnitAddress = cbDevice.UnitAddress;

                // WhenAnyValue emits the current value at once and then each later change, so the
                // addresses are applied again on the dispatcher right after the direct copy above.
                cbDevice.WhenAnyValue(x => x.NetworkAddress).ObserveOn(srsvc.Dispatcher).Subscribe(addr => NetworkAddress = addr);
                cbDevice.WhenAnyValue(x => x.UnitAddress).ObserveOn(srsvc.Dispatcher).Subscribe(addr => UnitAddress = addr);
            }

            // The abstract handler is passed as a delegate and is not called here, so the derived
            // override runs only when the command executes.
            OnButtonClick = ReactiveCommand.CreateFromTask(ButtonClickActionHandler);
        }
    }
}
