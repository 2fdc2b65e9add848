/*
 * Adds light source life, mode and test group to the emergency-lighting row base, each raising
 * change notification through RaiseAndSetIfChanged. The test group starts at 255, which the field
 * comment defines as testing the device itself.
 */
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using System.Reactive.Linq;

namespace IxneNor.CBus.Commission.ViewModels
{
    public abstract class BaseDeviceEELRowModel : BaseEELRowModel
    {
        private int mode;
        private int lightsourcelife;

        /// <summary>
        /// Test Group = 255 means testing the device now, otherwise group 0 to 126 that needs testing now.
        /// </summary>
        protected int testgroup = 255;

        public BaseDeviceEELRowModel()
        { }

        public int LightSourceLife {
            get => lightsourcelife;
            set => this.RaiseAndSetIfChanged(ref lightsourcelife, value);
        }
        /// <summary>
        /// Subclasses can write the protected testgroup field directly, but a direct write skips
        /// RaiseAndSetIfChanged and so raises no change notification. Only this setter notifies.
        /// </summary>
        public int TestGroup {
            get => testgroup;
            set => this.RaiseAndSetIfChanged(ref testgroup, value);
        }
        public int Mode {
            get => mode;
            set => this.RaiseAndSetIfChanged(ref mode, value);
        }
    }
}
