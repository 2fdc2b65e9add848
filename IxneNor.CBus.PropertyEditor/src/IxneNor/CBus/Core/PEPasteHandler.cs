/*
 * Pastes copied C-Bus groups into a destination network application. It checks that every copied
 * address is free at the destination and exists in the copy source. If any pasted name fails
 * IsValidGroupName, a dialog shown through Interactions.DisplaySecondaryWindow lets the user remap
 * addresses and names. PasteGroupsAsync then performs the paste. Services come from the
 * constructor or from the Splat locator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Splat;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Core
{
    public sealed class PEPasteHandler
    {
        private NLog.Logger? logger;
        private readonly INetworkService networkservice;
        private readonly IDialogService dialogservice;
        private readonly ISchedulerService schedulerservice;

        /// <summary>
        /// A service passed in takes precedence; each argument left null is resolved from
        /// Locator.Current.
        /// </summary>
        public PEPasteHandler(INetworkService? nsvc = null, IDialogService? dsvc = null, ISchedulerService? ssvc = null)
        {
            networkservice = nsvc ?? Locator.Current.GetService<INetworkService>();
            dialogservice = dsvc ?? Locator.Current.GetService<IDialogService>();
            schedulerservice = ssvc ?? Locator.Current.GetService<ISchedulerService>();
        }

        /// <summary>
        /// Created on first access, named after the runtime type's name, and cached in the field.
        /// </summary>
        public NLog.Logger Log => logger ??= NLog.LogManager.GetLogger(GetType().Name);

        /// <summary>
        ///  Pastes groups based on <see cref="CommissionPaste.GetCopyAddressList" />.
        /// </summary>
        /// <param name="networkaddress">Destination network address</param>
        /// <param name="destinationApplicationAddress">Destination application address</param>
        /// <param name="range">Represents the path in the hierarchy, where the user is located</param>
        /// <param name="data">Data to be pasted ,options and node type to be copied</param>
        public async Task PasteGroupsForPEApplicationChange(int networkaddress, int destinationApplicationAddress, Range range, CommissionPaste data)
        {
            // Any node type other than Group returns without pasting.
            if (CommissionPasteNodeType.Group == data.PasteNodeType)
            {
                IEnumerable<int> groupsToBeCopied = data.GetCopyAddressList();
                var availableaddresses = networkservice.GetAvailableGroupAddresses(
                    networkaddress, destinationApplicationAddress
                    );

                // One unavailable address silently aborts the whole paste. Example: copying 5 and
                // 9 when only 5 is free at the destination returns here.
                var conflictingAddresses = groupsToBeCopied.Where(x => !availableaddresses.Contains(x));
                if (conflictingAddresses.Any())
                {
                    return;
                }

                // Destination groups, used for the name-collision check and as the dialog's
                // existing rows.
                var existinggroups = await networkservice
                                        .GetGroupsAsync(
                                            data.CBusCopyData.Project.Name,
                                            networkaddress,
                                            destinationApplicationAddress,
                                            null
                                            );

                // The copy source is read as one network with one application; SingleOrDefault
                // throws if there is more than one of either.
                int cbuscopynetworkaddress = data.CBusCopyData.Project.Networks.SingleOrDefault().Address;
                int cbuscopyapplicationaddress = data.CBusCopyData.Project.Networks.SingleOrDefault().Applications.SingleOrDefault().Address;

                IEnumerable<Group> pastedgroups = Enumerable.Empty<Group>();

                pastedgroups = await networkservice
                                        .GetGroupsAsync(
                                                data.CBusCopyData.Project.Name,
                                                cbuscopynetworkaddress,
                                                cbuscopyapplicationaddress,
                                                groupsToBeCopied
                                        );

                // Every copied address must match a loaded source group; any unmatched address
                // ends the method silently.
                var allconflictaddressone = groupsToBeCopied.Where(x => !(pastedgroups.Any(i => i.Address == x)));
                if (allconflictaddressone.Any())
                {
                         return;
                }
                bool isvalidname(string name)
                {
                    return IsValidGroupName(name, existinggroups, pastedgroups);
                }

                // The dialog appears only when at least one pasted name is invalid; otherwise the
                // groups keep their original addresses and names.
                if(pastedgroups.Any(x => !isvalidname(x.Name)))
                {
                    // Existing rows are indexed by position (0, 1, 2...) with no address choices.
                    // Pasted rows use their source address as index and offer the available
                    // destination addresses.
                    var args1 = new SecondaryWindowArgs(SecondaryWindow.PasteForPEDialog,
                                    range, availableaddresses,
                                    existinggroups.Select((row, index) => new EntryRowModelDO(index, row.Address, row.Name, null)),
                                    pastedgroups.Select(row => new EntryRowModelDO(row.Address, row.Address, row.Name, availableaddresses)),
                                    data.PasteNodeType
                                );

                    // A null result skips this block and pastes the original list. A false result
                    // cancels. A list of rows replaces the copy list and sets the remapping.
                    var data1 = await Interactions.DisplaySecondaryWindow.Handle(args1);
                    if (data1 != null)
                    {
                        var items = data1 as IEnumerable<IEntryRowModel>;
                        groupsToBeCopied = Enumerable.Empty<int>();
                        if (items == null && data1 is bool confirmed && !confirmed)
                        {
                            Log.Trace($"User cancelled operation {nameof(PasteGroupsForPEApplicationChange)}");
                            return;
                        }
                        if (items != null)
                        {
                            // Pasted rows carry their source address as Index, so this rebuilds
                            // the copy list. SetAlteredData records each row's chosen destination
                            // address and name.
                            groupsToBeCopied = items.Select(x => x.Index);
                            var ss = items.Select(x => new RemappedPasteData(x.Index, x.Address, x.Name));
                            data.SetAlteredData(ss);
                        }
                    }
                }

                // AlteredData holds the remapped pairs when the dialog returned rows; execution
                // resumes on the captured context.
                await networkservice.PasteGroupsAsync(networkaddress,
                    destinationApplicationAddress, data.CBusCopyData.Project.Name, cbuscopynetworkaddress,
                    cbuscopyapplicationaddress, groupsToBeCopied,
                    data.AlteredData).ConfigureAwait(true);
            }
        }

        /// <summary>
        /// Only the emptiness check trims, so a whitespace-only name fails, while the 32-character
        /// limit counts surrounding spaces. Example: "Hall" fails if a destination group already
        /// has that name.
        /// </summary>
        bool IsValidGroupName(string name, IEnumerable<Group> existinggroups, IEnumerable<Group> pastedgroups)
        {
            if (string.IsNullOrEmpty(name.Trim()))
            {
                return false;
            }

            //max length of a name is 32 chars
            if (32 < name.Length)
            {
                return false;
            }

            // A valid name does not contain invalid chars
            if (!CGateUtilities.IsValidCGateParameter(name))
            {
                return false;
            }
            // Finding existing names
            if (existinggroups.Any(g => g.Name == name))
            {
                return false;
            }

            // Finding duplicate names among pasted groups
            if (pastedgroups.Count(g => g.Name == name) > 1)
            {
                // The limit is above one because the checked name is itself among the pasted
                // groups, so two pasted groups named "Hall" both fail.
                return false;
            }

            return true;
        }
    }

}
