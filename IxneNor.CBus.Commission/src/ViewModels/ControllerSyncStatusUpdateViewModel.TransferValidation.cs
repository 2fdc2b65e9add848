/*
 * Works out, before a transfer to a controller, which database tagmaps, levels and objects must be
 * created on the controller or updated there, and which of them clash with what it already holds.
 * The results go into the view model's shared collections. ValidateTagsForTransferOperationAsync
 * first sorts each database tagmap against the controller's tagmaps, then derives object creates
 * and updates from the sorted tags. When the controller is not in its default state and holds
 * differing data, it opens a conflict window, and the user's choices there become objsneedstoskip.
 * Otherwise, any duplicates open the duplicate window. Before either window opens, the method
 * waits for a popup that is already open.
 */
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

// Ignore Spelling: CBus

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class ControllerSyncStatusUpdateViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Returns true when the transfer may go on, because nothing needed the user or the user
        /// chose Continue. Returns false on cancellation, or after a declined window has closed the
        /// status dialog.
        /// </summary>
        private async Task<bool> ValidateTagsForTransferOperationAsync()
        {
            try
            {
                // These fields are rebuilt on every call, so nothing sorted by an earlier run
                // remains in them.
                tagmapupdaterequired = new Dictionary<string, CacCBusTagmapExt>();
                newtagmapneedstocreate = new Dictionary<string, CacCBusTagmapExt>();
                newlevelstocreate = new Dictionary<string, CacCBusTagmapExt>();
                levelstoupdate = new Dictionary<string, CacCBusTagmapExt>();
                duplicatetags = new List<CacCBusTagmapExt>();

                foreach (var dbItem in dbtagmaps.Values)
                {
                    // With no controller tagmaps nothing can match, so one query marks every valid
                    // database tagmap as new. The loop then breaks, since that query already
                    // covered all the items.
                    if (controllercbustagmaps == null || !controllercbustagmaps.Any())
                    {
                        newtagmapneedstocreate = dbtagmaps.Values.Where(x => IsValidNewTagmap(x, true)).ToDictionary(x => x.Address);
                        break;
                    }

                    // A duplicate is only set aside here and is not compared any further.
                    if (IsDuplicateTag(dbItem, controllercbustagmaps))
                    {
                        duplicatetags.Add(dbItem);
                    }
                    else
                    {
                        // A controller address on network 0 is read as the local network, as the
                        // retrieve reads it; the tag is then compared and updated at the controller's address.
                        var matchingitem = controllercbustagmaps.FirstOrDefault(x => x.Address.Equals(dbItem.Address) ||
                            (x.Address.Split('/')[0] == "0" && dbItem.Address.Equals(localnetworkaddress + x.Address[1..])));
                        // With no match, the tagmap is handled as a new one below. The database
                        // item then takes the controller's address, so that every key from here on
                        // and the controller-side lookups before the conflict window use the same
                        // string.
                        if (matchingitem != null)
                        {
                            dbItem.Address = matchingitem.Address;
                            bool levelsmatching = AreLevelsEqual(dbItem.CBusTagmap.Levels, matchingitem.CBusTagmap.Levels);
                            bool aretagsmatching = IsMatchingTagMaps(dbItem, matchingitem);

                            if (aretagsmatching && levelsmatching)
                            {
                                // Tags and levels both equal means the controller is already up to
                                // date for this address.
                                continue;
                            }

                            // Levels are compared only for three-part addresses. For any other
                            // address a level difference is ignored, and only the tag comparison
                            // decides.
                            if (!levelsmatching && dbItem.Address.Split('/').Length == 3)
                            {
                                // If the controller has no levels, every database level is new.
                                if (matchingitem.CBusTagmap.Levels?.Any() != true &&
                                    dbItem.CBusTagmap.Levels?.Any() == true)
                                {
                                    dbItem.CBusTagmap.SetNewLevelsToCreate(dbItem.CBusTagmap.Levels);
                                    newlevelstocreate[dbItem.Address] = dbItem;
                                }
                                else if (matchingitem.CBusTagmap.Levels?.Any() == true &&
                                         dbItem.CBusTagmap.Levels?.Any() == true)
                                {
                                    // A database level that reuses a controller level's text under
                                    // another value makes the tagmap a duplicate. For example,
                                    // controller 1:"Low" and database 2:"Low".
                                    if (matchingitem.CBusTagmap.Levels.Any(x =>
                                            dbItem.CBusTagmap.Levels.Any(y => !y.Value.Equals(x.Value) && y.Text.Equals(x.Text))))
                                    {
                                        duplicatetags.Add(dbItem);
                                    }
                                    else
                                    {
                                        // Same value, different text, so these levels are
                                        // conflicts. For example, with controller {1:"Low",
                                        // 2:"High"} and database {1:"Dim", 3:"Full"}, level
                                        // 1:"Dim" conflicts.
                                        var matchinglevels = dbItem.CBusTagmap.Levels.Where(x =>
                                            matchingitem.CBusTagmap.Levels.Any(y => y.Value == x.Value && !y.Text.Equals(x.Text)));
                                        var conflictedlevels = matchinglevels.Where(x =>
                                            !matchingitem.CBusTagmap.Levels.Any(y => y.Value != x.Value && y.Text.Equals(x.Text)));
                                        if (conflictedlevels?.Any() == true)
                                        {
                                            dbItem.CBusTagmap.SetConflictLevels(conflictedlevels.ToArray());
                                            levelstoupdate[dbItem.Address] = dbItem;
                                        }

                                        // Values the controller lacks are new levels. In the
                                        // example above, 3:"Full".
                                        var newincominglevels =
                                            dbItem.CBusTagmap.Levels.Where(x =>
                                                !matchingitem.CBusTagmap.Levels.Any(y => y.Value == x.Value));
                                        var newvalidlevels = newincominglevels.Where(x =>
                                            !matchingitem.CBusTagmap.Levels.Any(y => y.Value != x.Value && y.Text.Equals(x.Text)));
                                        if (newvalidlevels?.Any() == true)
                                        {
                                            // The text filter is applied again to the new values,
                                            // giving the same set as newvalidlevels.
                                            dbItem.CBusTagmap.SetNewLevelsToCreate(
                                              newincominglevels
                                                .Where(x => !matchingitem.CBusTagmap.Levels.Any(y => y.Value != x.Value && y.Text.Equals(x.Text)))
                                                .ToArray());
                                            newlevelstocreate[dbItem.Address] = dbItem;
                                        }
                                    }
                                }
                            }

                            // A tag difference is recorded as an update unless the level checks
                            // already made the item a duplicate.
                            if (!aretagsmatching && !duplicatetags.Contains(dbItem))
                            {
                                tagmapupdaterequired[dbItem.Address] = dbItem;
                            }
                        }
                        else if (IsValidNewTagmap(dbItem, true))
                        {
                            newtagmapneedstocreate[dbItem.Address] = dbItem;
                        }
                    }
                }

                // Each call fills a database-side and a controller-side dictionary, which are
                // handed together to the conflict view model.
                GetConflictedDeviceTags(out Dictionary<string, CacCBusTagmapExt> conflicteddbdevicetags, out Dictionary<string, CacCBusTagmapExt> conflictedcontroldevicetags);
                GetConflictedErrorDeviceObjs(out Dictionary<string, CacObjTag> conflicteddberrorobjs, out Dictionary<string, CacObjTag> conflictedcontrolerrorobjs);

                // Objects whose address equals or begins with a duplicate tag's address, or begins
                // with a conflicted error object's key, are left out of the comparison.
                var validdbobjs = dbcbusobjs.Where(x => !duplicatetags.Any(y => y.Address.Equals(x.Address) || x.Address.StartsWith(y.Address))
                                                        && !conflicteddberrorobjs.Any(y => x.Address.StartsWith(y.Key)));
                // Except drops the objects equal to a controller object under CacObjTag's
                // equality. What remains either differs from the controller or is missing from it.
                var objsdiffer = validdbobjs.Except(controllercbusobjs)?.ToDictionary(x => x.Address);
                // Differing objects whose address exists on the controller are updates. The rest
                // become new objects, but only if IsValidNewObject accepts them.
                objsupdaterequired = objsdiffer?.Where(x => controllercbusobjs.Any(c => c.Address.Equals(x.Key)))
                                                                     .ToDictionary(x => x.Key, x => x.Value);
                newobjsneedstocreate = objsdiffer?.Except(objsupdaterequired)
                                  ?.Where(x => IsValidNewObject(x.Value))
                                  ?.ToDictionary(x => x.Key, x => x.Value);

                // The conflict window is needed only when something on a non-default controller
                // would be overwritten or clashes. Items that are only new need no window.
                if (!IsControllerInDefault &&
                    (tagmapupdaterequired.Any() || (objsupdaterequired?.Any() == true) || (levelstoupdate?.Any() == true) ||
                     conflicteddbdevicetags.Any() || conflicteddberrorobjs.Any()))
                {
                    // These controller-side counterparts, keyed by address, let the window show
                    // both sides of each update.
                    var controllerconflicttagmap = (controllercbustagmaps ?? Enumerable.Empty<CacCBusTagmapExt>()).Where(x => tagmapupdaterequired.Any(a => a.Key.Equals(x.Address)))
                                                                      ?.ToDictionary(x => x.Address);
                    var controllerconflictobjs = controllercbusobjs.Where(x => objsupdaterequired.Any(a => a.Key.Equals(x.Address)))
                                                                          ?.ToDictionary(x => x.Address);
                    var controllerconflictlevels = (controllercbustagmaps ?? Enumerable.Empty<CacCBusTagmapExt>()).Where(
                      x => levelstoupdate.Any(a => a.Key.Equals(x.Address)))
                      .ToDictionary(x => x.Address);

                    ControllerSyncConflictResolveViewModel resolveViewModel = new ControllerSyncConflictResolveViewModel(devicename, ipaddress,
                      tagmapupdaterequired, controllerconflicttagmap, objsupdaterequired, controllerconflictobjs, levelstoupdate, controllerconflictlevels, duplicatetags, false);
                    resolveViewModel.UpdatedDeviceTags(conflicteddbdevicetags, conflictedcontroldevicetags);
                    resolveViewModel.UpdateConflictedErrorObjs(conflicteddberrorobjs, conflictedcontrolerrorobjs);

                    // If the resolve view model lists no items, validation passes without any
                    // window. On this path the duplicate window is not shown either.
                    if (resolveViewModel.ProjectItems.Count != 0)
                    {
                        // An open popup is awaited first. The signal is then cleared so later
                        // checks skip the wait, and a cancellation requested by then ends
                        // validation with false without closing the status dialog.
                        if (popupdialogactive)
                        {
                            if (popupwaitsignal != null)
                            {
                                await popupwaitsignal.Task;
                                popupwaitsignal = null;
                            }

                            if (ControllerCancellationToken.IsCancellationRequested)
                            {
                                return false;
                            }
                        }

                        var result = ShowResolveConflictWindow(resolveViewModel);
                        if (result.Reason == DialogReason.Continue)
                        {
                            // Skipped entries matching a conflicted error object's key are
                            // replaced by the address of every database object under that key, so
                            // the whole group under it is skipped.
                            objsneedstoskip = resolveViewModel.GetObjectsNeedsToSkip();
                            objsneedstoskip.RemoveAll(x => conflicteddberrorobjs.Any(y => y.Key.Equals(x)));
                            objsneedstoskip.AddRange(dbcbusobjs.Where(x => conflicteddberrorobjs.Any(y => x.Address.StartsWith(y.Key)))
                                                                         .Select(x => x.Address));
                        }
                        else
                        {
                            // Declining closes the status dialog, and the method returns false.
                            CloseStatusUpdateDialog();
                        }

                        return result.Reason == DialogReason.Continue;
                    }

                    return true;
                }

                // Reached only when the conflict branch was not taken, for example when the
                // controller is in default or nothing needs updating.
                if (duplicatetags.Any())
                {
                    if (popupdialogactive)
                    {
                        if (popupwaitsignal != null)
                        {
                            await popupwaitsignal.Task;
                            popupwaitsignal = null;
                        }

                        if (ControllerCancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }
                    }

                    // The duplicate window gets the same popup wait and cancellation check as the
                    // conflict window.
                    var dlgresult = ShowDuplicateWindow();
                    if (dlgresult.Reason != DialogReason.Continue)
                    {
                        CloseStatusUpdateDialog();
                    }

                    return dlgresult.Reason == DialogReason.Continue;
                }

                return true;
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown with its original stack, so the caller
                // still sees the failure.
                Log.Error(ex);
                throw;
            }
        }

        // The conflict and duplicate windows take the status window (a WPF Window) as parent. They are
        // called from here so that the sort above loads no WPF type until a window is to be shown.
        private DialogResult ShowResolveConflictWindow(ControllerSyncConflictResolveViewModel resolveViewModel) =>
            controllersyncservice.ShowResolveConflictWindow(WindowHandler, resolveViewModel);

        /// <summary>
        /// Passes this view model itself, which holds duplicatetags, rather than a separate view
        /// model.
        /// </summary>
        private DialogResult ShowDuplicateWindow() => controllersyncservice.ShowDuplicateWindow(WindowHandler, this);
    }
}
