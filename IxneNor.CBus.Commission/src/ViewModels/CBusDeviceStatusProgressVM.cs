/*
 * Shows a progress window with a spinner during a CBus device status update, with ReturnValue
 * tracking the device's IsStatusUpdating flag inverted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ReactiveUI;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.Commission.ViewModels;

public class CBusDeviceStatusProgressVM : GenericModalWindowVM
{
	public CBusDeviceStatusProgressVM(CBusDevice cbusDevice)
	{
		ReturnValue = false;
		WindowTitle = Language.PropertyEditor.InbuiltCbusPowerSupply;
		WindowCaption = Language.PropertyEditor.DeviceConfiguration;
		OperationSuccess = true;
		OperationFailed = false;
		OperationCompleted = true;
		SpinnerDisplay = true;
		// WhenAnyValue emits the current value immediately, so an idle device sets ReturnValue
		// true at once.
		cbusDevice.WhenAnyValue(x => x.IsStatusUpdating).Subscribe(statusUpdate => { ReturnValue = !statusUpdate; });
	}

	public override async Task PreWindowLoadExecution(IEnumerable<object> parameters)
	{
	}
}
