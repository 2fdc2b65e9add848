/*
 * Pushes the project's configuration for one network from the local database to a controller over
 * its HTTP API. The push runs in stages, each awaited before the next: check the controller's
 * state, prepare and validate the data, write the local network setting, sync the routing table,
 * update and create tagmaps, then update and create group objects. The pending-change collections
 * it reads are fields of the partial class, shared with the preparation step that runs first.
 * Cancellation through ControllerCancellationToken is checked between stages and inside the object
 * loops. Failures are logged and reported in a dialog, and the controller's HttpClient is always
 * disposed at the end.
 */
using FluentValidation;
using Flurl.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class ControllerSyncStatusUpdateViewModel : ValidatableViewModel

    {
        /// <summary>
        /// Start the push opearion
        /// </summary>
        /// <param name="authenticationViewModel">Controller details</param>
        /// <param name="networkaddress">Network Address to push</param>
        public async Task ExecutePushAsync(CBusControllerAuthenticationViewModel authenticationViewModel, int networkaddress, int groupnumber)
        {
            Log.Info($"Enter {nameof(ExecutePushAsync)}");
            // Clears the pull flag so the shared view-model state marks this run as a push.
            this.PullOperationInProgress = false;
            try
            {
                // Stays false until the finally block, so the window shows the operation as
                // running for the whole push, including the error path.
                IsOperationCompleted = false;
                StatusMessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_CheckingController;
                sysdeviceaddress = await deviceservice.GetSysDeviceAddressUnderGroup(networkaddress, groupnumber);
                ipaddress = authenticationViewModel.IPAddress;
                // Tags on network 0 belong to the controller's local network, written below as Localnetwork.
                localnetworkaddress = networkaddress;
                iscontrollershacdevice = authenticationViewModel.IsShacAcDevice;
                // A device address of -1 means no system device was found under the group; nothing
                // is sent, but the finally block still reports the transfer as complete.
                if (sysdeviceaddress != -1)
                {
                    // These Newtonsoft settings ignore unknown members when deserializing, and the
                    // System.Text.Json options drop null properties, so request bodies carry only
                    // the fields that are set.
                    var jsonSerializerSettings = new JsonSerializerSettings();
                    jsonSerializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
                    var serializeroptionignorenull = new JsonSerializerOptions { DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

                    // Set before PrepareOperationData runs, so the later steps can read the
                    // controller's default state.
                    IsControllerInDefault = await CheckControllerInDefaultStateAsync(authenticationViewModel);
                    await PrepareOperationData(authenticationViewModel, networkaddress, jsonSerializerSettings);
                    // Because of the short-circuit &&, validation is not awaited once cancellation
                    // has been requested.
                    if (!ControllerCancellationToken.IsCancellationRequested && await ValidateTagsForTransferOperationAsync())
                    {

                        // Serialized with default options, so null members of the settings tag are
                        // written along with Localnetwork.
                        var settingsstring = JsonSerializer.Serialize(new CBusSettingsTag() { Localnetwork = networkaddress });
                        await authenticationViewModel.HttpClient.Request(CBusUtilities.GetCbusSettingPathSegment())
                        .WithBasicAuth(authenticationViewModel.UserName, authenticationViewModel.Password)
                        .WithHeader("Content-Type", "application/json")
                        .WithHeader("Accept", "application/json")
                        .PutStringAsync(settingsstring, cancellationToken: ControllerCancellationToken.Token);

                        // Reads the routing table that the database holds for the system device on
                        // this network, addressed as "network/p/device", for example "254/p/1".
                        var dbroutingtablejson = await cgateService.SendDBGetJsonCommandAsync("NAC_ROUTING_TABLE", $"{networkaddress}/p/{sysdeviceaddress}", false);
                        var dbroutingtable = JsonConvert.DeserializeObject<CacNetworkTag[]>(dbroutingtablejson);
                        // The controller's table is fetched only when the field is still empty, so
                        // a table loaded earlier is reused.
                        if (controllerroutingtables == null || controllerroutingtables.Length == 0)
                        {
                            controllerroutingtables = await authenticationViewModel.HttpClient.Request(CBusUtilities.GetNetworkPathSegment())
                            .WithBasicAuth(authenticationViewModel.UserName, authenticationViewModel.Password)
                            .WithHeader("Content-Type", "application/json")
                            .WithHeader("Accept", "application/json")
                            .GetJsonAsync<CacNetworkTag[]>(cancellationToken: ControllerCancellationToken.Token);
                        }

                        // Tables count as different when only one of them is null, or when either
                        // one has entries the other lacks. Except compares them as sets using
                        // CacNetworkTag equality, so [A, B] against [B, A] causes no transfer, and
                        // neither do duplicate entries.
                        if ((dbroutingtable != null && controllerroutingtables == null) || (dbroutingtable == null && controllerroutingtables != null) ||
                            dbroutingtable.Except(controllerroutingtables).Any() || controllerroutingtables.Except(dbroutingtable).Any())
                        {

                            StatusMessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_TransferNetwork;
                            // The controller's table is deleted first, then the database table, if
                            // there is one, is posted as a single request.
                            await authenticationViewModel.HttpClient.Request(CBusUtilities.GetNetworkPathSegment())
                            .WithBasicAuth(authenticationViewModel.UserName, authenticationViewModel.Password)
                            .WithHeader("Content-Type", "application/json")
                            .WithHeader("Accept", "application/json")
                            .DeleteAsync(cancellationToken: ControllerCancellationToken.Token);
                            // When the database has no table, the controller is left with its
                            // table deleted.
                            if (dbroutingtable != null)
                            {
                                var routingstring = JsonSerializer.Serialize(dbroutingtable);
                                await authenticationViewModel.HttpClient.Request(CBusUtilities.GetNetworkPathSegment())
                                .WithBasicAuth(authenticationViewModel.UserName, authenticationViewModel.Password)
                                .WithHeader("Content-Type", "application/json")
                                .WithHeader("Accept", "application/json")
                                .PostStringAsync(routingstring, cancellationToken: ControllerCancellationToken.Token);
                            }
                        }


                        //Update existing tagmap
                        if (!ControllerCancellationToken.IsCancellationRequested && tagmapupdaterequired?.Any() == true || levelstoupdate.Values?.Any() == true || newlevelstocreate.Values?.Any() == true)
                        {
                            StatusMessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_TransferTagmap;
                            // The list is filled in order: tagmap updates, then level updates,
                            // then new levels. New levels whose key is already in levelstoupdate
                            // are left out, so a key found in both is sent only once, with the
                            // update's value.
                            List<CacCBusTagmapExt> tagmaptoupdate = new List<CacCBusTagmapExt>();
                            if (tagmapupdaterequired.Values?.Any() == true)
                            {
                                tagmaptoupdate.AddRange(tagmapupdaterequired.Values);
                            }

                            if (levelstoupdate.Values?.Any() == true)
                            {
                                tagmaptoupdate.AddRange(levelstoupdate.Values);
                            }
                            var newlevels = newlevelstocreate.Where(x => !levelstoupdate.ContainsKey(x.Key)).Select(x => x.Value);
                            if (newlevels?.Any() == true)
                            {
                                tagmaptoupdate.AddRange(newlevels);
                            }

                            foreach (var tag in tagmaptoupdate)
                            {
                                // Encodes each slash so the whole address fits in one path
                                // segment, for example "254/56/10" becomes "254%2F56%2F10".
                                var address = tag.Address.Replace("/", "%2F");
                                // Only the CBusTagmap property is copied into a new CacCBusTagmap,
                                // so the extra members of the extended tag are not sent.
                                var tagmapstring = JsonSerializer.Serialize(new CacCBusTagmap() { CBusTagmap = tag.CBusTagmap }, typeof(CacCBusTagmap), serializeroptionignorenull);
                                var url = CBusUtilities.GetCbusTagMapPathSegment().Append(address).ToArray();
                                // One PUT per tag, awaited in turn, so a failed request aborts the
                                // rest through the catch block.
                                await authenticationViewModel.HttpClient.Request(url)
                                .WithBasicAuth(authenticationViewModel.UserName, authenticationViewModel.Password)
                                .WithHeader("Content-Type", "application/json")
                                .WithHeader("Accept", "application/json")
                                .PutStringAsync(tagmapstring, cancellationToken: ControllerCancellationToken.Token);
                            }
                        }

                        //Create new tagmap
                        if (!ControllerCancellationToken.IsCancellationRequested && newtagmapneedstocreate != null && newtagmapneedstocreate.Any())
                        {
                            StatusMessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_TransferTagmap;
                            // Splits by address depth: "254/56/10" has three parts and goes to
                            // withgav, while "254/56" has two and goes to withoutgav.
                            var withgav = newtagmapneedstocreate.Values.Where(x => x.Address.Split('/').Count() > 2);
                            var withoutgav = newtagmapneedstocreate.Values.Except(withgav);
                            if (withoutgav.Any())
                            {
                                foreach (var item in withoutgav)
                                {
                                    // Each shorter-address tagmap is serialized as a plain
                                    // CacCBusTagmap and posted on its own to the tagmap path.
                                    var objsstring = JsonSerializer.Serialize(item, typeof(CacCBusTagmap), serializeroptionignorenull);

                                    await authenticationViewModel.HttpClient.Request(CBusUtilities.GetCbusTagMapPathSegment())
                                       .WithBasicAuth(authenticationViewModel.UserName, authenticationViewModel.Password)
                                       .WithHeader("Content-Type", "application/json")
                                       .WithHeader("Accept", "application/json")
                                       .PostStringAsync(objsstring, cancellationToken: ControllerCancellationToken.Token);
                                }
                            }

                            if (withgav.Any())
                            {
                                // All deeper-address tagmaps are sent together in one POST to the
                                // objs path, serialized as the extended type.
                                var objsstring = JsonSerializer.Serialize(withgav, typeof(IEnumerable<CacCBusTagmapExt>), serializeroptionignorenull);

                                var response = await authenticationViewModel.HttpClient.Request(CBusUtilities.GetObjsPathSegment())
                                   .WithBasicAuth(authenticationViewModel.UserName, authenticationViewModel.Password)
                                   .WithHeader("Content-Type", "application/json")
                                   .WithHeader("Accept", "application/json")
                                   .PostStringAsync(objsstring, cancellationToken: ControllerCancellationToken.Token);
                            }

                        }

                        //Upadte existing group,object
                        if (!ControllerCancellationToken.IsCancellationRequested && objsupdaterequired != null && objsupdaterequired.Any())
                        {
                            // Count() and ElementAt(i) are evaluated on each pass. The
                            // cancellation check inside the loop stops the loop between requests.
                            for (int i = 0; i < objsupdaterequired.Count(); i++)
                            {
                                if (ControllerCancellationToken.IsCancellationRequested)
                                {
                                    break;
                                }

                                // The counter is shown before the item is sent, so the first
                                // message reads 0 of N.
                                StatusMessage = string.Format(IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_TransferObjs, i, objsupdaterequired.Count());
                                var obj = objsupdaterequired.ElementAt(i).Value;
                                // Null entries, and addresses listed in objsneedstoskip, are
                                // skipped without a request.
                                if (obj == null || objsneedstoskip != null && objsneedstoskip.Contains(obj.Address))
                                {
                                    continue;
                                }

                                var address = obj.Address.Replace("/", "%2F");
                                // The clone made by CloneForUpdateTag supplies the update body,
                                // which is serialized as a CacObjTag with nulls dropped.
                                var updateobj = obj.CloneForUpdateTag();
                                var objsstring = JsonSerializer.Serialize(updateobj, typeof(CacObjTag), serializeroptionignorenull);
                                // A body of two characters or fewer, such as "{}", carries no
                                // fields and is not sent.
                                if (string.IsNullOrEmpty(objsstring) || !(objsstring.Length > 2))
                                {
                                    continue;
                                }
                                var resp = await authenticationViewModel.HttpClient.Request(CBusUtilities.GetObjPathSegment().Append(address).ToArray())
                                   .WithBasicAuth(authenticationViewModel.UserName, authenticationViewModel.Password)
                                   .WithHeader("Content-Type", "application/json")
                                   .WithHeader("Accept", "application/json")
                                   .PutStringAsync(objsstring, cancellationToken: ControllerCancellationToken.Token);
                            }

                        }

                        //Create new group,objs
                        if (!ControllerCancellationToken.IsCancellationRequested && newobjsneedstocreate != null && newobjsneedstocreate.Any())
                        {
                            // New objects are posted in batches of at most packetcount (300) per
                            // request.
                            var lastidx = 0;
                            var packetcount = 300;
                            var currentpacketcount = 0;
                            while (currentpacketcount < newobjsneedstocreate.Count() && !ControllerCancellationToken.IsCancellationRequested)
                            {
                                // The end index is capped at the total count. For 750 objects the
                                // batches cover 0–300, 300–600 and 600–750, which makes three
                                // POSTs.
                                lastidx = (currentpacketcount + packetcount <= newobjsneedstocreate.Count() ? (currentpacketcount + packetcount) : newobjsneedstocreate.Count());
                                StatusMessage = string.Format(IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_TransferObjs, currentpacketcount, newobjsneedstocreate.Count());
                                // Take with a Range slices Values from currentpacketcount up to,
                                // but not including, lastidx.
                                var objsstring = JsonSerializer.Serialize(newobjsneedstocreate.Values.Take(new Range(currentpacketcount, lastidx)), typeof(IEnumerable<CacObjTag>), serializeroptionignorenull);
                                var response = await authenticationViewModel.HttpClient.Request(CBusUtilities.GetObjsPathSegment())
                                   .WithBasicAuth(authenticationViewModel.UserName, authenticationViewModel.Password)
                                   .WithHeader("Content-Type", "application/json")
                                   .WithHeader("Accept", "application/json")
                                   .PostStringAsync(objsstring, cancellationToken: ControllerCancellationToken.Token);
                                // Waits one second after each batch. The token is not passed to
                                // this delay, so the pause runs out even after cancellation, and
                                // the loop condition then ends the loop.
                                await Task.Delay(1000);
                                // Moves to the next batch; once it reaches the total count, the
                                // loop ends.
                                currentpacketcount = lastidx;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure in any stage ends the push at this point; requests already sent are
                // not rolled back.
                Log.Error(ex);
                // The status window is closed before the error dialog is shown.
                CloseStatusUpdateDialog();
                // An exception raised after cancellation was requested is only logged, with no
                // dialog.
                if (!ControllerCancellationToken.IsCancellationRequested)
                {
                    await dialogservice.ShowCustomDialogAsync(IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Title, Common.Error, string.Format(IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_TransferExceptionMessage, ex.Message), new DialogButton[] { DialogButton.Ok }, DialogButton.Ok, DialogType.Error, null);
                }
            }
            finally
            {
                // Always reports the transfer as complete, even after an error or when no system
                // device was found.
                StatusMessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_TransferComplete;
                IsOperationCompleted = true;
                // The controller's client is disposed and set to null, so any later request
                // through this authentication view model needs a new client.
                if (authenticationViewModel?.HttpClient != null)
                {
                    authenticationViewModel.HttpClient?.Dispose();
                    authenticationViewModel.HttpClient = null;
                }

                Log.Info($"Exit {nameof(ExecutePushAsync)}");
            }
        }

        /// <summary>
        /// Marks the operation complete before closing the window, so anything watching
        /// IsOperationCompleted sees the final state. WindowHandler may be null, in which case no
        /// window is closed.
        /// </summary>
        private void CloseStatusUpdateDialog()
        {
            IsOperationCompleted = true;
            WindowHandler?.Close();
        }

        #region Private Methods

        /// <summary>
        /// Update network name from controller
        /// </summary>
        /// <returns></returns>
        private async Task RefreshNetworkName()
        {
            // For each address in networkupdated, asks networkservice to refresh its name,
            // awaiting each in turn. Does nothing when the collection is null or empty.
            if (networkupdated?.Any() == true)
            {
                foreach (var netaddress in networkupdated)
                {
                    await networkservice.RefreshNetworkNameAsync(netaddress);
                }
            }
        }

        /// <summary>
        /// Goes through the tagmaps in order and stops at the first cancellation check that finds
        /// cancellation requested. Null entries and tags already in duplicatetags are skipped, and
        /// every other tag is passed to the single-tag CreateNewTagMap overload.
        /// </summary>
        private async Task CreateNewTagMap(IEnumerable<CacCBusTagmapExt> tagmaps)
        {
            foreach (var tag in tagmaps)
            {
                if (ControllerCancellationToken.IsCancellationRequested)
                {
                    break;
                }

                if (tag == null)
                {
                    continue;
                }

                if (duplicatetags.Contains(tag))
                {
                    continue;
                }

                await CreateNewTagMap(tag);
            }
        }

        #endregion
    }
}
