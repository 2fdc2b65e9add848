/*
 * Five device models share one base implementation and differ only in buttonCount (6, 4, 3, 2 or
 * 1). Each passes the same rockerCount 4, backlightBrightnessLevelMax 8 and
 * rockerFunctionsPairCount 4, and forwards its three optional services unchanged, which are null
 * when omitted.
 */
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model.Devices.CBus.Interfaces
{
    public class NccKeyInput6 : BaseNccKeyInputDevice
    {
        /// <summary>
        /// Adding another model means repeating this pattern with its own buttonCount. The base
        /// constructor receives every setting by name, so argument order does not matter.
        /// </summary>
        public NccKeyInput6(INetworkService nsvc = null, IDialogService dgsvc = null, ISchedulerService schsvc = null) : 
            base(buttonCount: 6, rockerCount: 4, backlightBrightnessLevelMax: 8, rockerFunctionsPairCount: 4, nsvc: nsvc, dgsvc: dgsvc, schsvc: schsvc)
        {

        }
    }

    public class NccKeyInput4 : BaseNccKeyInputDevice
    {
        public NccKeyInput4(INetworkService nsvc = null, IDialogService dgsvc = null, ISchedulerService schsvc = null) :
            base(buttonCount: 4, rockerCount: 4, backlightBrightnessLevelMax: 8, rockerFunctionsPairCount: 4, nsvc: nsvc, dgsvc: dgsvc, schsvc: schsvc)
        {
        }
    }

    public class NccKeyInput3 : BaseNccKeyInputDevice
    {
        public NccKeyInput3(INetworkService nsvc = null, IDialogService dgsvc = null, ISchedulerService schsvc = null) :
            base(buttonCount: 3, rockerCount: 4, backlightBrightnessLevelMax: 8, rockerFunctionsPairCount: 4, nsvc: nsvc, dgsvc: dgsvc, schsvc: schsvc)
        {
        }
    }

    public class NccKeyInput2 : BaseNccKeyInputDevice
    {
        public NccKeyInput2(INetworkService nsvc = null, IDialogService dgsvc = null, ISchedulerService schsvc = null) :
           base(buttonCount: 2, rockerCount: 4, backlightBrightnessLevelMax: 8, rockerFunctionsPairCount: 4, nsvc: nsvc, dgsvc: dgsvc, schsvc: schsvc)
        {
        }
    }

    public class NccKeyInput1 : BaseNccKeyInputDevice
    {
        /// <summary>
        /// Smallest variant: a single button, but the same four rockers and four rocker function
        /// pairs as the larger models.
        /// </summary>
        public NccKeyInput1(INetworkService nsvc = null, IDialogService dgsvc = null, ISchedulerService schsvc = null) :
           base(buttonCount: 1, rockerCount: 4, backlightBrightnessLevelMax: 8, rockerFunctionsPairCount: 4, nsvc: nsvc, dgsvc: dgsvc, schsvc: schsvc)
        {
        }
    }
}
