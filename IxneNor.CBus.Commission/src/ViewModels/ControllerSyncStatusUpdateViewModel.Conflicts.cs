/*
 * Finds devices whose database and controller records disagree. Both methods shorten
 * slash-separated point addresses to their first three segments, keep the first entry seen for
 * each shortened address, and then compare the entries whose address appears on both sides.
 * GetConflictedDeviceTags compares tagmap Group values, and GetConflictedErrorDeviceObjs compares
 * error device types. Each method returns two dictionaries with the same keys, database entries in
 * the first and controller entries in the second, built from the fields dbtagmaps,
 * controllercbustagmaps, dbcbusobjs and controllercbusobjs.
 */
namespace IxneNor.CBus.Commission.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using ReactiveUI;
    using IxneNor.CBus.Models;

    /// <summary>
    /// ControllerSyncStatusUpdateViewModel
    /// </summary>
    public partial class ControllerSyncStatusUpdateViewModel : ValidatableViewModel
    {
        /// <summary>
        /// Gets the conflicted tagmap devices.
        /// </summary>
        /// <param name="conflicteddbdevicetags">The conflicteddbdevicetags.</param>
        /// <param name="conflictedcontroldevicetags">The conflictedcontroldevicetags.</param>
        private void GetConflictedDeviceTags(out Dictionary<string, CacCBusTagmapExt> conflicteddbdevicetags, out Dictionary<string, CacCBusTagmapExt> conflictedcontroldevicetags)
        {
            // Database tagmaps grouped by device address, which is the first three segments of the
            // point key.
            var dbdevicetags = new Dictionary<string, CacCBusTagmapExt>();
            foreach (var item in this.dbtagmaps)
            {
                var keys = item.Key.Split('/');
                // Only keys with more than three segments count, so "1/2/3/4" becomes "1/2/3", and
                // "1/2/3" is skipped.
                if (keys.Length > 3)
                {
                    var address = $"{keys[0]}/{keys[1]}/{keys[2]}";
                    // The first point seen for a device sets its Group, and later points with the
                    // same prefix are ignored.
                    if (!dbdevicetags.ContainsKey(address))
                    {
                        // A new entry is built holding only Network, Application and Group, with
                        // the shortened address.
                        dbdevicetags.Add(address, new CacCBusTagmapExt()
                        {
                            Address = address, CBusTagmap = new CBusTagmapTag() { Network = item.Value.CBusTagmap.Network, Application = item.Value.CBusTagmap.Application, Group = item.Value.CBusTagmap.Group }
                        });
                    }
                }
            }

            var cntdevicetags = new Dictionary<string, CacCBusTagmapExt>();
            foreach (var item in controllercbustagmaps)
            {
                var keys = item.Address.Split('/');
                // Controller addresses follow the same rule as the database keys.
                if (keys.Length > 3)
                {
                    var address = $"{keys[0]}/{keys[1]}/{keys[2]}";
                    if (!cntdevicetags.ContainsKey(address))
                    {
                        cntdevicetags.Add(address, new CacCBusTagmapExt()
                        {
                            Address = address, CBusTagmap = new CBusTagmapTag() { Network = item.CBusTagmap.Network, Application = item.CBusTagmap.Application, Group = item.CBusTagmap.Group }
                        });
                    }
                }
            }

            // A device conflicts when both sides have its address and their Group values differ by
            // Equals; a device found on only one side is not a conflict.
            var conflictbdevicetags = dbdevicetags.Where(x => cntdevicetags.Any(y => y.Key.Equals(x.Key) && !y.Value.CBusTagmap.Group.Equals(x.Value.CBusTagmap.Group))).ToDictionary(x => x.Key, x => x.Value);

            conflicteddbdevicetags = conflictbdevicetags;

            // The controller side is narrowed to the conflicting addresses, so both outputs share
            // one key set.
            conflictedcontroldevicetags = cntdevicetags.Where(x => conflictbdevicetags.Any(y => y.Key.Equals(x.Key))).ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Gets the conflicted error device objs.
        /// </summary>
        /// <param name="conflicteddberrorobjs">The database conflicted error device objs.</param>
        /// <param name="conflictedcontrolerrorobjs">The controller conflicted error device objs.</param>
        private void GetConflictedErrorDeviceObjs(out Dictionary<string, CacObjTag> conflicteddberrorobjs, out Dictionary<string, CacObjTag> conflictedcontrolerrorobjs)
        {
            var dberrordeviceobjs = new Dictionary<string, CacObjTag>();
            foreach (var item in this.dbcbusobjs)
            {
                var keys = item.Address.Split('/');
                // Here only addresses with exactly four segments are used, so "1/2/3/4/5" is
                // skipped, unlike in the tagmap method.
                if (keys.Length == 4)
                {
                    var address = $"{keys[0]}/{keys[1]}/{keys[2]}";
                    if (!dberrordeviceobjs.ContainsKey(address))
                    {
                        // The Errorparams reference is passed into the new entry unchanged, while
                        // the tagmap fields are copied.
                        dberrordeviceobjs.Add(address, new CacObjTag()
                        {
                            Address = address, Cbustagmap = new CBusTagmapTag() { Network = item.Cbustagmap.Network, Application = item.Cbustagmap.Application, Group = item.Cbustagmap.Group }, Errorparams = item.Errorparams
                        });
                    }
                }
            }

            var cnterrordeviceobjs = new Dictionary<string, CacObjTag>();
            foreach (var item in controllercbusobjs)
            {
                var keys = item.Address.Split('/');
                if (keys.Length == 4)
                {
                    var address = $"{keys[0]}/{keys[1]}/{keys[2]}";
                    if (!cnterrordeviceobjs.ContainsKey(address))
                    {
                        cnterrordeviceobjs.Add(address, new CacObjTag()
                        {
                            Address = address, Cbustagmap = new CBusTagmapTag() { Network = item.Cbustagmap.Network, Application = item.Cbustagmap.Application, Group = item.Cbustagmap.Group }, Errorparams = item.Errorparams
                        });
                    }
                }
            }

            // Both device types must be non-empty and differ, so "DIMMER" against "RELAY"
            // conflicts, while an empty or missing type on either side never does.
            var conflicterrorobjs = dberrordeviceobjs.Where(x => !string.IsNullOrEmpty(x.Value?.Errorparams?.CbeDevicetype) && cnterrordeviceobjs.Any(y => y.Key.Equals(x.Key) && !string.IsNullOrEmpty(y.Value?.Errorparams?.CbeDevicetype) && !y.Value.Errorparams.CbeDevicetype.Equals(x.Value.Errorparams.CbeDevicetype))).ToDictionary(x => x.Key, x => x.Value);

            conflicteddberrorobjs = conflicterrorobjs;
            // The controller entries are filtered to the same addresses as the database conflicts.
            conflictedcontrolerrorobjs = cnterrordeviceobjs.Where(x => conflicterrorobjs.Any(y => y.Key.Equals(x.Key))).ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
