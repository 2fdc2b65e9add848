/*
 * Identifies each secondary window the application can open, from project and network editing to
 * DALI readdressing and key input setup.
 */
namespace IxneNor.CBus.Core
{
    public enum SecondaryWindow
    {
        /// <summary>
        /// Values are implicit from zero, so inserting a member renumbers every later one;
        /// NewProject is the default.
        /// </summary>
        NewProject,
        RenameProject,
        AddNetwork,
        AddApplication,
        AddMultipleDevice,
        SupportInformation,
        EditApplication,
        PasteConflict,
        RenameConflict,
        UnravelResult,
        FiftyFiftyTransaction,
        EditGroup,
        EditLevel,
        DaliProjectDeviceReaddress,
        DaliNetworkDeviceReaddress,
        DaliNetworkDeviceReplace,
        EditEELDevice,
        ProjectNameConflict,
        DimmerModeConflict,
        EditNccKeyInputUnitProfiles,
        NccKeyInputSequenceManager,
        NccKeyInputKeyAssignmentOverview,
        ConfirmChannelDimmingMode,
        GenericModal,
        ControlTester,
        PasteForPEDialog,
        TurnOnDeviceStatus,
        AddMultipleDaliDevices
    }
}
