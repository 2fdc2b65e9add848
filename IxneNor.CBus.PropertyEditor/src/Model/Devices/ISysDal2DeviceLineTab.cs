/*
 * Declares the settings a gateway line tab exposes, and derives its DALI get/set line index.
 */
using System.Reactive;
using IxneNor.CBus.PropertyEditor.Model.CBus;

namespace IxneNor.CBus.PropertyEditor.Model.Devices;

public interface ISysDal2DeviceLineTab {

    int KeyLineIndex { get; }

    int StatusUpdateInterval { get; set; }

    int MissingDeviceThreshold { get; set; }

    int WboRecoveryLevel { get; set; }

    CbusObservableGroup WboEnableGroup { get; }

    int DaliGetSetLineIndex { get => KeyLineIndex + 1; }
   
}
