/*
 * Reconciles tagmaps and objects read from a controller against their database copies, matching
 * them by Address. The results go into the view model's shared collection fields rather than being
 * returned. Tagmaps are classified first, one at a time, into buckets such as unchanged, update,
 * new tagmap, new level, conflicting level or duplicate. Objects are then split by set difference
 * into update, create, unchanged and delete groups. Update and level conflicts go to a
 * conflict-resolve window built from both sides, while duplicates alone go to a duplicate window.
 * Before either window opens, the code waits on any pending popup signal and checks the controller
 * cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

using NLog;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.CGate;
using System.IO.Compression;
using System.Data;
using IxneNor.CBus.Commission.Views;
using System.Windows.Threading;
using FluentValidation;
using System.Security.Policy;
using System.Reactive;
using System.Net.NetworkInformation;
using IxneNor.CBus.Commission.Services;
using System.Reactive.Linq;
using System.Windows;
using ActiproSoftware.Windows;
using DynamicData;
using System.Diagnostics.Eventing.Reader;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.TextFormatting;

namespace IxneNor.CBus.Commission.ViewModels{
    public partial class ControllerSyncStatusUpdateViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Compares the controller's tagmaps and objects with the database and fills the update,
        /// create, conflict and duplicate collections. Returns true when import may go ahead, and
        /// false when the user does not choose Continue or cancellation is requested. Exceptions are
        /// logged and rethrown.
        /// </summary>
        private async Task<bool> ValidateTagsForRetrieveOperation()
        {
            try
            {
                statusmessage = IxneNor.CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_Status_ComparingData;
                // These are new instances on each run, so buckets from an earlier comparison do
                // not carry into this one; the resolve window receives these dictionaries.
                tagmapupdaterequired = new Dictionary<string, CacCBusTagmapExt>();
                newtagmapneedstocreate = new Dictionary<string, CacCBusTagmapExt>();
                newlevelstocreate = new Dictionary<string, CacCBusTagmapExt>();
                levelstoupdate = new Dictionary<string, CacCBusTagmapExt>();
                duplicatetags = new List<CacCBusTagmapExt>();
                // Awaited before the comparison loop, so the preload over the controller tagmaps
                // finishes first.
                await PreLoadNetwoks(controllercbustagmaps);

                foreach (CacCBusTagmapExt cntItem in controllercbustagmaps)
                {
                    // With no database tagmaps, every valid controller tagmap is new, so the whole
                    // set is copied on the first pass and the loop ends. ToDictionary throws if
                    // two valid controller tagmaps share an Address. An empty controller list
                    // skips the loop and leaves the tagmap buckets empty.
                    if (dbtagmaps == null || !dbtagmaps.Any())
                    {
                        newtagmapneedstocreate = controllercbustagmaps.Where(x => IsValidNewTagmap(x)).ToDictionary(x => x.Address);
                        break;
                    }

                    // Linear search by Address over the database values for each controller item,
                    // so the cost grows with the product of both counts.
                    CacCBusTagmapExt? matchingitem = dbtagmaps.Values.FirstOrDefault(x => x.Address.Equals(cntItem.Address));

                    if (matchingitem is not null)
                    {
                        bool levelsmatching = AreLevelsEqual(cntItem.CBusTagmap.Levels, matchingitem.CBusTagmap.Levels);
                        bool aretagsmatching = IsMatchingTagMaps(cntItem, matchingitem);
                        // Identical tag data and identical levels need no action.
                        if (aretagsmatching && levelsmatching)
                            continue;
                        // Level reconciliation runs only for addresses that split into exactly
                        // three '/'-separated parts; for other addresses, differing levels alone
                        // record nothing here.
                        if (!levelsmatching && cntItem.Address.Split('/').Length == 3)
                        {
                            // A level text reused under a different value makes the tagmap a
                            // duplicate. Example: database level (Value 10, Text "Low") and
                            // controller level (Value 20, Text "Low").
                            if (matchingitem.CBusTagmap.Levels.Any(x => cntItem.CBusTagmap.Levels.Any(y => !y.Value.Equals(x.Value) && y.Text.Equals(x.Text))))
                            {
                                duplicatetags.Add(cntItem);
                            }
                            else if (matchingitem.CBusTagmap.Levels?.Any() != true && cntItem.CBusTagmap.Levels?.Any() == true)
                            {
                                // The database has no levels (null or empty) but the controller
                                // does, so all controller levels are marked for creation.
                                cntItem.CBusTagmap.SetNewLevelsToCreate(cntItem.CBusTagmap.Levels);
                                newlevelstocreate[cntItem.Address] = cntItem;

                            }
                            else if (matchingitem.CBusTagmap.Levels?.Any() == true
                                && cntItem.CBusTagmap.Levels?.Any() == true)
                            {
                                
                                // Controller levels whose Value exists in the database under a
                                // different Text. Example: database (1, "On") against controller
                                // (1, "Full") lands here. The level is kept as conflicted unless
                                // "Full" is the text of some other database value.
                                var matchinglevels = cntItem.CBusTagmap.Levels.Where(x => matchingitem.CBusTagmap.Levels.Any(y => y.Value == x.Value && !(y.Text.Equals(x.Text))));
                                var conflictedlevels = matchinglevels.Where(x => !matchingitem.CBusTagmap.Levels.Any(y => y.Value != x.Value && y.Text.Equals(x.Text)));
                                if (conflictedlevels?.Any() == true)
                                {
                                    cntItem.CBusTagmap.SetConflictLevels(conflictedlevels.ToArray());
                                    // Indexer assignment keyed by Address, so a repeated address
                                    // overwrites its entry instead of throwing.
                                    levelstoupdate[cntItem.Address] = cntItem;
                                }
                                // Controller levels whose Value is absent from the database, for
                                // example controller (2, "Half") when the database only has value
                                // 1. They are kept only if their text is not already used by a
                                // different database value.
                                var newincominglevels = cntItem.CBusTagmap.Levels.Where(x => !matchingitem.CBusTagmap.Levels.Any(y => y.Value == x.Value));
                                var newvalidlevels = newincominglevels.Where(x => !matchingitem.CBusTagmap.Levels.Any(y => y.Value != x.Value && y.Text.Equals(x.Text)));
                                if (newvalidlevels?.Any() == true)
                                {
                                    cntItem.CBusTagmap.SetNewLevelsToCreate(newincominglevels
                                        .Where(x => !matchingitem.CBusTagmap.Levels.Any(y => (y.Value != x.Value) && y.Text.Equals(x.Text)))
                                        .ToArray());
                                    newlevelstocreate[cntItem.Address] = cntItem;
                                }

                                // A text clash on either the changed levels or the new levels also
                                // lists the tagmap as a duplicate.
                                if (matchinglevels.Any(x => matchingitem.CBusTagmap.Levels.Any(y => (y.Value != x.Value && y.Text.Equals(x.Text)))) ||
                                newincominglevels.Any(x => matchingitem.CBusTagmap.Levels.Any(y => (y.Value != x.Value && y.Text.Equals(x.Text)))))
                                {
                                    duplicatetags.Add(cntItem);
                                }
                            }

                        }

                        // Tag data differences are handled only if the level checks did not
                        // already flag the item as a duplicate, so the same item is never both
                        // queued for update and flagged.
                        if (!aretagsmatching && !duplicatetags.Contains(cntItem))
                        {
                            // When CheckDuplicateLabel reports true the item goes to the
                            // duplicates; otherwise it is queued for update.
                            if (!CheckDuplicateLabel(cntItem))
                            {
                                tagmapupdaterequired[cntItem.Address] = cntItem;
                            }
                            else
                            {
                                duplicatetags.Add(cntItem);
                            }
                        }
                    }
                    else
                    {
                        // A controller tagmap with no database counterpart becomes a new tagmap if
                        // valid, unless CheckDuplicateLabel reports a clash. An invalid one is
                        // passed to TryUpdateUnconfiguredTags.
                        if (IsValidNewTagmap(cntItem))
                        {
                            if (CheckDuplicateLabel(cntItem))
                            {
                                duplicatetags.Add(cntItem);
                            }
                            else
                            {
                                newtagmapneedstocreate[cntItem.Address] = cntItem;
                            }
                        }
                        else if (cntItem is not null)
                        {
                            TryUpdateUnconfiguredTags(cntItem);
                        }
                    }
                }
                // Except uses CacObjTag equality, so only controller objects unequal to every
                // database object remain; ToDictionary throws if two of them share an Address.
                // Those whose address exists in the database need updating, and the rest become
                // new objects if valid.
                Dictionary<string, CacObjTag>? objsdiffer = controllercbusobjs.Except(dbcbusobjs)?.ToDictionary(x => x.Address);
                objsupdaterequired = objsdiffer?.Where(x => dbcbusobjs.Any(c => c.Address.Equals(x.Key)))?.ToDictionary(x => x.Key, x => x.Value);
                // Except on key/value pairs removes the entries already in objsupdaterequired,
                // leaving addresses the database lacks.
                newobjsneedstocreate = objsdiffer?.Except(objsupdaterequired)?.Where(x => IsValidNewObject(x.Value))?.ToDictionary(x => x.Key, x => x.Value);
                // Controller objects at known addresses that are equal to their database copy.
                existingobjsnochange = controllercbusobjs.Where(x => dbcbusobjs.Any(c => c.Address.Equals(x.Address)))?.Except(objsupdaterequired.Values)?.ToDictionary(x => x.Address);
                // Database objects whose Address matches no controller tagmap are marked for
                // deletion; the check runs against the tagmaps, not the controller objects.
                objsneedstodelete = dbcbusobjs.Where(x => !controllercbustagmaps.Any(c => c.Address.Equals(x.Address)))?.ToDictionary(x => x.Address);
                
                // Duplicates alone do not enter this branch. When it is entered, the duplicate
                // list goes to the resolve view model instead of the duplicate window.
                if (tagmapupdaterequired?.Any() == true || objsupdaterequired?.Any() == true || levelstoupdate?.Any() == true)
                {
                     // Database counterparts of each conflicted address, so the resolve window can
                     // show both sides.
                     var dbconflicttagmap = dbtagmaps.Values
                        .Where(x => tagmapupdaterequired.Any(a => a.Key.Equals(x.Address)))?.ToDictionary(x => x.Address);
                    var dbconflictobjs = dbcbusobjs.Where(x => objsupdaterequired.Any(a => a.Key.Equals(x.Address)))?.ToDictionary(x => x.Address);
                    var dbconflictlevels = dbtagmaps.Values.Where(x => levelstoupdate.Any(a => a.Key.Equals(x.Address)))?.ToDictionary(x => x.Address);

                    ControllerSyncConflictResolveViewModel resolveViewModel = new ControllerSyncConflictResolveViewModel(devicename, ipaddress,
                        dbconflicttagmap, tagmapupdaterequired,
                        dbconflictobjs, objsupdaterequired,
                        dbconflictlevels, levelstoupdate,
                        duplicatetags,
                        true);

                    // If the resolve view model yields no project items, no window opens and
                    // execution falls through to return true, even when duplicates were found.
                    if(resolveViewModel.ProjectItems.Count > 0 )
                    {
                        // The window is shown only after the active popup's signal completes. The
                        // signal is then cleared so later calls do not wait on a finished task,
                        // and a cancellation during that wait returns false.
                        if (popupdialogactive)
                        {
                            if (popupwaitsignal is not null)
                            {
                                await popupwaitsignal.Task;
                                popupwaitsignal = null;
                            }
                            if (ControllerCancellationToken.IsCancellationRequested)
                            {
                                return false;
                            }
                        }
                        DialogResult result = controllersyncservice.ShowResolveConflictWindow(WindowHandler, resolveViewModel);
                        // Any result other than Continue closes the status dialog and makes the
                        // method return false.
                        if (result.Reason != DialogReason.Continue)
                        {
                            CloseStatusUpdateDialog();
                        }
                        return result.Reason == DialogReason.Continue;
                    }
                    
                }
                else if (duplicatetags != null && duplicatetags.Any())
                {
                    // Same wait-then-check-cancellation sequence as the conflict path, run before
                    // the duplicate window opens.
                    if (popupdialogactive)
                    {
                        if (popupwaitsignal is not null)
                        {
                            await popupwaitsignal.Task;
                            popupwaitsignal = null;
                        }
                        if (ControllerCancellationToken.IsCancellationRequested)
                        {
                            return false;
                        }
                    }
                    // The duplicate window receives this view model itself rather than separate
                    // collections.
                    DialogResult dlgresult = controllersyncservice.ShowDuplicateWindow(WindowHandler, this);
                    if (dlgresult.Reason != DialogReason.Continue)
                    {
                        CloseStatusUpdateDialog();
                    }
                    return dlgresult.Reason == DialogReason.Continue;
                }

                    // Reached when nothing needs resolving, or when the resolve view model has no
                    // project items.
                    return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }
        }
    }
}
