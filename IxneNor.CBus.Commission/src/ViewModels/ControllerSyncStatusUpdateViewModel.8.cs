namespace IxneNor.CBus.Commission.ViewModels;

public partial class ControllerSyncStatusUpdateViewModel : ValidatableViewModel
{
}
