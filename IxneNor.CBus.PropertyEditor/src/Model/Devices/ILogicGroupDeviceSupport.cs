/*
 * Exposes four fixed logic groups, a list of dimmer channel logic entries and the logic functions
 * as an ObservableCollection of object. It also offers two hooks that raise change notices by
 * property name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public interface ILogicGroupDeviceSupport
    {
        NCCLogicGroup LogicGroup1 { get; }

        NCCLogicGroup LogicGroup2 { get; }

        NCCLogicGroup LogicGroup3 { get; }

        NCCLogicGroup LogicGroup4 { get; }

        IList<DimmerChannelLogic> LogicChannels { get; }

        public ObservableCollection<object> GetLogicFunctions();

        void RaiseLogicGroupAddressChanged(string propertyName);

        /// <summary>
        /// This lets outside code raise a property-changed notice by name on the implementing
        /// object.
        /// </summary>
        void AccessRaisePropertyChanged(string propertyName);
    }
}
