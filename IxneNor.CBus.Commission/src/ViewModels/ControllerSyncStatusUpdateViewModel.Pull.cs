/*
 * Runs a pull from a controller into the project. It looks up the group's system device and
 * records the controller's IP address, its local network and its device kind in fields shared with
 * the rest of the class. It then prepares the comparison data and checks the tags. If the run
 * isn't cancelled and the check passes, it writes in a fixed order: tagmap updates, new tagmaps,
 * changed objects, new objects, deletions, then the network name. Errors are logged and reported.
 * The finally block always marks the run complete and closes the HTTP connection.
 */
using Newtonsoft.Json;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class ControllerSyncStatusUpdateViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Start the pull operation: the controller's tagmaps and objects are compared with the
        /// project and, once accepted, written into it.
        /// </summary>
        /// <param name="authenticationViewModel">Controller details</param>
        /// <param name="networkaddress">Network Address to pull</param>
        public async Task ExecutePullAsync(CBusControllerAuthenticationViewModel authenticationViewModel, int networkaddress, int groupnumber)
        {
            Log.Info($"Enter {nameof(ExecutePullAsync)}");
            this.PullOperationInProgress = true;
            try
            {
                IsOperationCompleted = false;
                StatusMessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_CheckingController;
                // A result of -1 means the group has no system device. The whole pull is then
                // skipped, but the finally block still reports completion.
                sysdeviceaddress = await deviceservice.GetSysDeviceAddressUnderGroup(networkaddress, groupnumber);
                ipaddress = authenticationViewModel.IPAddress;
                // Tags on network 0 belong to the controller's local network, the one synced.
                localnetworkaddress = networkaddress;
                iscontrollershacdevice = authenticationViewModel.IsShacAcDevice;
                if (sysdeviceaddress != -1)
                {
                    // Ignore lets controller JSON carry members the models lack without failing
                    // deserialization.
                    var jsonSerializerSettings = new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Ignore };
                    await PrepareOperationData(authenticationViewModel, networkaddress, jsonSerializerSettings);
                    // Cancellation is checked before validation. When
                    // ValidateTagsForRetrieveOperation returns false, nothing is written to the
                    // project.
                    if (!ControllerCancellationToken.IsCancellationRequested && await ValidateTagsForRetrieveOperation())
                    {
                        StatusMessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_UpdatingContent;
                        await UpdateTagMap(tagmapupdaterequired.Values.Concat(levelstoupdate.Values));
                        StatusMessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_CreatingNewContent;
                        // A new level whose key is also in levelstoupdate was already written by
                        // UpdateTagMap above. It is filtered out so the same level isn't also
                        // created; for example, key 5 in both dictionaries is only updated.
                        await CreateNewTagMap(newtagmapneedstocreate.Values.Concat(newlevelstocreate.Where(x => !levelstoupdate.ContainsKey(x.Key)).Select(x => x.Value)));
                        // The object list is loaded only after the tagmap writes and before any
                        // object is added, updated or deleted.
                        await InitializeDbObjectList(networkaddress, groupnumber);
                        StatusMessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_UpdatingObjectsProperties;
                        // A null dictionary becomes an empty sequence, so that step writes
                        // nothing.
                        await AddOrUpdateObjectInDb(networkaddress, groupnumber, objsupdaterequired?.Values.AsEnumerable() ?? Enumerable.Empty<CacObjTag>());
                        StatusMessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_CreatingNewObjects;
                        await AddOrUpdateObjectInDb(networkaddress, groupnumber, newobjsneedstocreate?.Values.AsEnumerable() ?? Enumerable.Empty<CacObjTag>());
                        StatusMessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_DeletingObjectsContent;
                        await DeleteObjectFromDb(objsneedstodelete?.Values.AsEnumerable() ?? Enumerable.Empty<CacObjTag>());
                        StatusMessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_UpdatingProject;
                        await RefreshNetworkName();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                CloseStatusUpdateDialog();
                // A cancelled run only logs the error; no dialog is shown.
                if (!ControllerCancellationToken.IsCancellationRequested)
                {
                    await dialogservice.ShowCustomDialogAsync(IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Title, Common.Error, string.Format(IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_RetrieveExceptionMessage, ex.Message), new DialogButton[] { DialogButton.Ok }, DialogButton.Ok, DialogType.Error, null);
                }
            }
            finally
            {
                // Runs on success, on skip, on failure and on cancel alike. The status therefore
                // ends as retrieve complete in every case, and the HTTP connection is always
                // closed.
                StatusMessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_RetrieveComplete;
                IsOperationCompleted = true;
                CloseHttpConnection(authenticationViewModel);
                Log.Info($"Exit {nameof(ExecutePullAsync)}");
            }
        }
    }
}
