/*
 * Checks a controller's tag maps against the project during a controller sync. Each address is
 * read as up to five separator-delimited components: network, application, group, channel and
 * sub-channel. TryUpdateUnconfiguredTags looks each address up through networkservice. A found
 * object records the project's names in dbtagmaps and tagmapupdaterequired. A missing one may be
 * queued in newtagmapneedstocreate once IsValidNewTagmap and CheckDuplicateLabel agree.
 * PreLoadNetwoks fills skippednetworkaddresses, which both validators read, so network skips apply
 * only after it has run. Other helpers compare tag maps and level arrays, find name clashes, probe
 * the controller's default state over HTTP and confirm cancellation.
 */
using DynamicData;
using FluentValidation;
using Flurl.Http;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace IxneNor.CBus.Commission.ViewModels
{
    using Quartz;
    using Application = CBus.Models.Application;

    public partial class ControllerSyncStatusUpdateViewModel : ValidatableViewModel
    {
        /// <summary>
        /// The address depth decides the outcome. Lookups walk down from network to sub-channel. At
        /// the level where the address ends, an existing project object puts its names into
        /// dbtagmaps under the same address, records the controller item in tagmapupdaterequired,
        /// and the method returns. If that object is missing, isvalidnentry is set and the item
        /// becomes a creation candidate at the end. An unparsable component or an unknown network
        /// ends the method with no change.
        /// </summary>
        private void TryUpdateUnconfiguredTags(CacCBusTagmapExt cntItem)
        {
            bool isvalidnentry = false;
            string[] addrcomponents = cntItem.Address.Split(CBusConstants.PATH_SEPARATOR);
            // Only the first component must parse here. Network 0 is rewritten to
            // localnetworkaddress before any lookup, so every lookup below names a concrete
            // network.
            if (addrcomponents is not null && addrcomponents.Length > 0 && int.TryParse(addrcomponents[0], out var networkaddress))
            {
                if (networkaddress == 0)
                {
                    networkaddress = localnetworkaddress;
                }

                var network = this.networkservice.LookupNetwork(networkaddress);
                if (network == null)
                {
                    return;
                }
                    

                // A network-level address has no creation path. It updates the name entry and
                // falls through, but isvalidnentry stays false, so the final block adds nothing.
                if (addrcomponents.Length == 1)
                {
                    this.tagmapupdaterequired[cntItem.Address] = cntItem;
                    CacCBusTagmapExt nettagmap = new CacCBusTagmapExt
                    {
                        Address = cntItem.Address,
                        CBusTagmap = new CBusTagmapTag()
                        {
                            Network = network.TagName
                        }
                    };
                    this.dbtagmaps[nettagmap.Address] = nettagmap;
                }

                // The application looked up here is reused for the Application name at every
                // deeper level.
                if (addrcomponents.Length > 1 && int.TryParse(addrcomponents[1], out int appaddress))
                {
                    var app = this.networkservice.LookupApplication(networkaddress, appaddress);
                    if (addrcomponents.Length == 2)
                    {
                        // An unsupported application is handled like a missing one: the item is
                        // only marked as a candidate, and IsValidNewTagmap later refuses it
                        // anyway.
                        if (app != null && CBusUtilities.IsSupportedApplication(appaddress))
                        {
                            this.tagmapupdaterequired[cntItem.Address] = cntItem;
                            CacCBusTagmapExt apptagmap = new CacCBusTagmapExt
                            {
                                Address = cntItem.Address,
                                CBusTagmap = new CBusTagmapTag()
                                {
                                    Network = network.TagName,
                                    Application = app.Name
                                }
                            };
                            this.dbtagmaps[apptagmap.Address] = apptagmap;
                            return;
                        }
                        else
                        {
                            isvalidnentry = true;
                        }
                    }

                    if (addrcomponents.Length > 2 && int.TryParse(addrcomponents[2], out int grpaddress))
                    {
                        // A group number equal to GROUP_ADDRESS_UPPER_LIMIT is neither updated nor
                        // marked. At exactly three components it leaves isvalidnentry false, and
                        // IsValidNewTagmap refuses that number as well.
                        if (addrcomponents.Length == 3 && CBusConstants.GROUP_ADDRESS_UPPER_LIMIT != grpaddress)
                        {
                            Group grp = this.networkservice.LookupGroup(networkaddress, appaddress, grpaddress);
                            if (grp != null)
                            {
                                this.tagmapupdaterequired[cntItem.Address] = cntItem;
                                var grptagmap = new CacCBusTagmapExt
                                {
                                    Address = cntItem.Address,
                                    CBusTagmap = new CBusTagmapTag()
                                    {
                                        Network = network.TagName,
                                        Application = app.Name,
                                        Group = grp.Name
                                    }
                                };
                                this.dbtagmaps[grptagmap.Address] = grptagmap;
                                return;
                            }
                            else
                            {
                                isvalidnentry = true;
                            }
                        }

                        if (addrcomponents.Length > 3 && int.TryParse(addrcomponents[3], out int chnladdress))
                        {
                            // The device is looked up by the group number, and its name, not a
                            // group's, fills the Group field of channel and sub-channel entries.
                            // Both lookups are reused at depth five.
                            var device = this.networkservice.LookupDevice(networkaddress, appaddress, grpaddress);
                            var chnl = this.networkservice.LookupChannel(networkaddress, appaddress, grpaddress, chnladdress);
                            if (addrcomponents.Length == 4)
                            {
                                if (device != null && chnl != null)
                                {
                                    this.tagmapupdaterequired[cntItem.Address] = cntItem;
                                    var chnltagmap = new CacCBusTagmapExt
                                    {
                                        Address = cntItem.Address,
                                        CBusTagmap = new CBusTagmapTag()
                                        {
                                            Network = network.TagName,
                                            Application = app.Name,
                                            Group = device.Name,
                                            Subgroup = chnl.Name
                                        }
                                    };
                                    this.dbtagmaps[chnltagmap.Address] = chnltagmap;
                                    return;
                                }
                                else
                                {
                                    isvalidnentry = true;
                                }
                            }

                            if (addrcomponents.Length > 4 && int.TryParse(addrcomponents[4], out int subchnladdress))
                            {
                                var subchnl = this.networkservice.LookupSubChannel(networkaddress, appaddress, grpaddress, chnladdress, subchnladdress);
                                if (addrcomponents.Length == 5)
                                {
                                    // Depth five needs the device, the channel and the sub-channel
                                    // to exist. If any one is missing, the item is only marked as
                                    // a candidate.
                                    if (device != null && chnl != null && subchnl != null)
                                    {
                                        this.tagmapupdaterequired[cntItem.Address] = cntItem;
                                        var subchnltagmap = new CacCBusTagmapExt
                                        {
                                            Address = cntItem.Address,
                                            CBusTagmap = new CBusTagmapTag()
                                            {
                                                Network = network.TagName,
                                                Application = app.Name,
                                                Group = device.Name,
                                                Subgroup = chnl.Name,
                                                Node = subchnl.Name
                                            }
                                        };
                                        this.dbtagmaps[subchnltagmap.Address] = subchnltagmap;
                                        return;
                                    }
                                    else
                                    {
                                        isvalidnentry = true;
                                    }
                                }

                            }

                        }

                    }


                }
                // A candidate is queued only if IsValidNewTagmap accepts it and
                // CheckDuplicateLabel finds no existing object already using its name at that
                // level.
                if (isvalidnentry && this.IsValidNewTagmap(cntItem))
                {
                    if(!this.CheckDuplicateLabel(cntItem))
                    {
                        this.newtagmapneedstocreate[cntItem.Address] = cntItem;
                    }
                }
            }
        }

        /// <summary>
        /// Object tags need at least three components, so network- and application-level objects
        /// are always refused. A non-numeric network or application component also refuses. Unlike
        /// the tag map checks, network 0 is tested against skippednetworkaddresses as is, without
        /// mapping to localnetworkaddress.
        /// </summary>
        private bool IsValidNewObject(CacObjTag obj)
        {
            if (obj is null) return false;

            string[] addrcomponents = obj.Address.Split(CBusConstants.PATH_SEPARATOR);
            if (addrcomponents.Length < 3) return false;

            if (int.TryParse(addrcomponents[0], out int networkaddress) &&
                int.TryParse(addrcomponents[1], out int appaddress))
            {
                // Application 206 needs a fourth component; every other application passes this
                // condition.
                bool grouptargetexists = appaddress == 206 ? addrcomponents.Length > 3 : true;

                // All four conditions must hold. A null skip list counts as no network skipped.
                return (!(this.skippednetworkaddresses?.Contains(networkaddress) ?? false) &&
                    CBusUtilities.IsSupportedApplication(appaddress) &&
                    !(this.iscontrollershacdevice && appaddress == 238) &&
                    grouptargetexists);
            }
            else return false;
        }

        /// <summary>
        /// True when the project already has an object with this item's name at the item's level,
        /// checked through the networkservice NameExists calls. Level two checks Application, level
        /// three checks Group, level four checks Group as a device name and Subgroup as a channel
        /// name, and level five also checks Node as a sub-channel name. A null item, a
        /// network-level item or an unparsable component gives false.
        /// </summary>
        private bool CheckDuplicateLabel(CacCBusTagmapExt cntItem)
        {
            if (cntItem is null) return false;

            string[] addrcomponents = cntItem.Address.Split(CBusConstants.PATH_SEPARATOR);
            if (addrcomponents.Length > 1 && int.TryParse(addrcomponents[0], out int networkaddress) &&
                int.TryParse(addrcomponents[1], out int appaddress))
            {
                if (networkaddress == 0)
                {
                    networkaddress = localnetworkaddress;
                }

                if (addrcomponents.Length == 2 && this.networkservice.ApplicationNameExists(networkaddress, cntItem.CBusTagmap.Application))
                {
                    return true;
                }

                // Only the group name is checked here; the third component is not parsed at this
                // depth.
                if (addrcomponents.Length == 3 && this.networkservice.GroupNameExists(networkaddress, appaddress, cntItem.CBusTagmap.Group))
                {
                    return true;
                }

                if (addrcomponents.Length > 3 && int.TryParse(addrcomponents[2], out int grpaddress) &&
                    int.TryParse(addrcomponents[3], out int channeladdress))
                {
                    // Both names must already exist. Example: device name Hall exists but channel
                    // name Lamp does not, so this gives false and the method ends false.
                    if (addrcomponents.Length == 4 && (this.networkservice.DeviceNameExists(networkaddress, appaddress, cntItem.CBusTagmap.Group)
                         && this.networkservice.ChannelNameExists(networkaddress, appaddress, grpaddress, cntItem.CBusTagmap.Subgroup)))
                    {
                        return true;
                    }

                    if (addrcomponents.Length == 5 && (this.networkservice.DeviceNameExists(networkaddress, appaddress, cntItem.CBusTagmap.Group)
                         && this.networkservice.ChannelNameExists(networkaddress, appaddress, grpaddress, cntItem.CBusTagmap.Subgroup)
                         && this.networkservice.SubChannelNameExists(networkaddress, appaddress, grpaddress, channeladdress, cntItem.CBusTagmap.Node)))
                    {
                        return true;
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Resets skippednetworkaddresses on every call, even for null or empty input, then uses
        /// only the network-level exempt tags. A network found in the project has its cache
        /// preloaded. A network not found goes to the skip list, so IsValidNewTagmap and
        /// IsValidNewObject refuse its entries.
        /// </summary>
        private async Task PreLoadNetwoks(IEnumerable<CacCBusTagmapExt> excempttag)
        {
            this.skippednetworkaddresses = new List<int>();
            if (excempttag is null ||
                !excempttag.Any())
                return;

            // The query is deferred, so Any and the loop each rerun the split and parse. int.Parse
            // throws on a non-numeric single component rather than skipping it. Distinct works on
            // raw numbers before 0 is mapped, so both 0 and the local network's own number are
            // visited if both appear.
            var netaddresses = excempttag.Where(x => x.Address.Split(CBusConstants.PATH_SEPARATOR).Length == 1).Select(x => int.Parse(x.Address)).Distinct();
            if (netaddresses is null ||
                !netaddresses.Any())
                return;

            foreach (int net in netaddresses)
            {
                int temp = net;
                if (temp == 0)
                {
                    temp = localnetworkaddress;
                }

                if (this.networkservice.LookupNetwork(temp) == null)
                {
                    skippednetworkaddresses.Add(temp);
                    continue;
                }
                // Awaited inside the loop, so networks preload one after another in query order.
                await this.networkservice.PreLoadCacheForNetworkAsync(temp);
            }
        }

        /// <summary>
        /// True means the entry may be created. The address needs at least two components, the
        /// network must not be skipped, and the application must be supported. Application 238 is
        /// refused on an iscontrollershacdevice controller, and nothing may already exist at the
        /// address's own level. A transfer, whose tags all stand in the project, skips that last check.
        /// </summary>
        private bool IsValidNewTagmap(CacCBusTagmapExt newtagmap, bool transfer = false)
        {
            if (newtagmap is null) return false;

            string[] addrcomponents = newtagmap.Address.Split(CBusConstants.PATH_SEPARATOR);
            // A bare network address is never a new entry.
            if (addrcomponents.Length == 1) return false;

            if (addrcomponents.Length > 1 && int.TryParse(addrcomponents[0], out int networkaddress) &&
                int.TryParse(addrcomponents[1], out int appaddress))
            {
                if (networkaddress == 0)
                {
                    networkaddress = localnetworkaddress;
                }

                // The skip list comes from PreLoadNetwoks; with a null list nothing is skipped.
                if (this.skippednetworkaddresses?.Contains(networkaddress) ?? false) return false;

                if (!CBusUtilities.IsSupportedApplication(appaddress)) return false;

                if (iscontrollershacdevice && appaddress == 238) return false;

                // Each existence check fires only when the address ends at that level, so a deeper
                // address passes even when its parent exists. Example: with the application
                // present and the group absent, a three-component address passes this check and
                // the group check.
                if (!transfer && addrcomponents.Length == 2 && this.networkservice.LookupApplication(networkaddress, appaddress) != null)
                {
                    return false;
                }

                if (addrcomponents.Length > 2 && int.TryParse(addrcomponents[2], out int grpaddress))
                {
                    // The limit group number is refused at any depth of three or more, transfers
                    // included.
                    if (grpaddress == CBusConstants.GROUP_ADDRESS_UPPER_LIMIT) return false;

                    if (!transfer && addrcomponents.Length == 3 && this.networkservice.LookupGroup(networkaddress, appaddress, grpaddress) != null)
                    {
                        return false;
                    }

                    if (addrcomponents.Length > 3 && int.TryParse(addrcomponents[3], out int channeladdress))
                    {
                        if (!transfer && addrcomponents.Length == 4 && this.networkservice.LookupChannel(networkaddress, appaddress, grpaddress, channeladdress) != null)
                        {
                            return false;
                        }

                        if (addrcomponents.Length > 4 && int.TryParse(addrcomponents[4], out int subchanneladdress))
                        {
                            if (!transfer && addrcomponents.Length == 5 && this.networkservice.LookupSubChannel(networkaddress, appaddress, grpaddress, channeladdress, subchanneladdress) != null)
                            {
                                return false;
                            }
                        }

                    }
                }
            }
            // Also reached when the network, application or a deeper component fails to parse,
            // because the parse results only gate the checks.
            return true;
        }

        /// <summary>
        /// Two tag maps match when they share an address and carry the same names for that depth.
        /// Levels one to three compare a single field, level four compares Group and Subgroup, and
        /// level five also compares Node. Depth is taken from x; with equal addresses, y has the
        /// same depth. Different addresses, one null side or more than five components give false.
        /// </summary>
        private bool IsMatchingTagMaps(CacCBusTagmapExt x, CacCBusTagmapExt y)
        {
            if (ReferenceEquals(x, y)) return true;
            else if (x is null || y is null) return false;
            else
            {
                if (x.Address.Equals(y.Address))
                {
                    // The same CBusTagmap object, or both null, counts as a match before any names
                    // are read.
                    if (ReferenceEquals(x.CBusTagmap, y.CBusTagmap)) return true;
                    if (x.CBusTagmap is null || y.CBusTagmap is null) return false;

                    string[] xaddrcomponents = x.Address.Split(CBusConstants.PATH_SEPARATOR);

                    // Network comparison
                    if (xaddrcomponents.Length == 1)
                    {
                        return x.CBusTagmap.Network.Equals(y.CBusTagmap.Network);
                    }

                    // Application comparison
                    if (xaddrcomponents.Length == 2)
                    {
                        return x.CBusTagmap.Application.Equals(y.CBusTagmap.Application);
                    }

                    // Group comparison
                    if (xaddrcomponents.Length == 3)
                    {
                        return x.CBusTagmap.Group.Equals(y.CBusTagmap.Group);
                    }

                    // Channel comparison
                    if (xaddrcomponents.Length == 4)
                    {
                        // Network and Application are not compared here; the equal address already
                        // ties them.
                        return x.CBusTagmap.Group.Equals(y.CBusTagmap.Group) && x.CBusTagmap.Subgroup.Equals(y.CBusTagmap.Subgroup);
                    }

                    // Sub-Channel comparison
                    if (xaddrcomponents.Length == 5)
                    {
                        return x.CBusTagmap.Group.Equals(y.CBusTagmap.Group) && x.CBusTagmap.Subgroup.Equals(y.CBusTagmap.Subgroup)
                            && x.CBusTagmap.Node.Equals(y.CBusTagmap.Node);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Looks for a name clash: a target at the same depth and under the same parent numbers,
        /// with a different number at some level, that uses the same name. At depths two to five it
        /// also gives true when duplicatetags holds this address or one of its ancestors, so
        /// descendants of a flagged tag are flagged too. A null source, list or CBusTagmap, an
        /// unparsable component or more than five components gives false.
        /// </summary>
        private bool IsDuplicateTag(CacCBusTagmapExt sourcetag, IEnumerable<CacCBusTagmapExt> targettagmaps)
        {
            if (sourcetag is null || targettagmaps is null)
                return false;

            if (sourcetag.CBusTagmap is null) return false;

            string[] stagaddrcomponents = sourcetag.Address.Split(CBusConstants.PATH_SEPARATOR);
            if (stagaddrcomponents.Length == 1)
            {
                // Network names are compared across all network-level tags, excluding the source's
                // own address; duplicatetags is not consulted at this depth.
                return targettagmaps.Any(tag => tag.Address.Split(CBusConstants.PATH_SEPARATOR).Length == 1 &&
                    !tag.Address.Equals(sourcetag.Address) &&
                    tag.CBusTagmap is not null &&
                    tag.CBusTagmap.Network.Equals(sourcetag.CBusTagmap.Network));
            }

            // At depths two to five, a target with an empty name never clashes, and network
            // numbers are compared raw, without mapping 0.
            if (stagaddrcomponents.Length == 2 && int.TryParse(stagaddrcomponents[0], out int netaddress) && int.TryParse(stagaddrcomponents[1], out int appaddress))
            {
                return duplicatetags.Any(x => this.IsParentOrSameAddress(sourcetag, x)) ||
                    targettagmaps.Any(tag =>
                    {
                        string[] tagaddrcomponents = tag.Address.Split(CBusConstants.PATH_SEPARATOR);

                        return tagaddrcomponents != null && tagaddrcomponents.Length == 2 && int.TryParse(tagaddrcomponents[0], out var cchnetaddr) && netaddress == cchnetaddr &&
                        int.TryParse(tagaddrcomponents[1], out var cchappaddr) && appaddress != cchappaddr &&
                        tag.CBusTagmap is not null &&
                        (!string.IsNullOrEmpty(tag.CBusTagmap.Application) && tag.CBusTagmap.Application.Equals(sourcetag.CBusTagmap.Application));
                    });
            }

            if (stagaddrcomponents.Length == 3 && int.TryParse(stagaddrcomponents[0], out netaddress) && int.TryParse(stagaddrcomponents[1], out appaddress) &&
                                                int.TryParse(stagaddrcomponents[2], out int grpaddress))
            {
                return duplicatetags.Any(x => this.IsParentOrSameAddress(sourcetag, x)) ||
                    targettagmaps.Any(tag =>
                    {
                        string[] tagaddrcomponents = tag.Address.Split(CBusConstants.PATH_SEPARATOR);

                        return tagaddrcomponents != null && tagaddrcomponents.Length == 3 && int.TryParse(tagaddrcomponents[0], out var cchnetaddr) && netaddress == cchnetaddr &&
                        int.TryParse(tagaddrcomponents[1], out var cchappaddr) && appaddress == cchappaddr &&
                        int.TryParse(tagaddrcomponents[2], out var cchgrpaddr) && grpaddress != cchgrpaddr &&
                        tag.CBusTagmap is not null &&
                        (!string.IsNullOrEmpty(tag.CBusTagmap.Group) && tag.CBusTagmap.Group.Equals(sourcetag.CBusTagmap.Group));
                    });

            }

            if (stagaddrcomponents.Length == 4 && int.TryParse(stagaddrcomponents[0], out netaddress) && int.TryParse(stagaddrcomponents[1], out appaddress) &&
                                                int.TryParse(stagaddrcomponents[2], out grpaddress) && int.TryParse(stagaddrcomponents[3], out int chnladdress))
            {
                return duplicatetags.Any(x => this.IsParentOrSameAddress(sourcetag, x)) ||
                    targettagmaps.Any(tag =>
                    {
                        string[] tagaddrcomponents = tag.Address.Split(CBusConstants.PATH_SEPARATOR);

                        // Because && binds tighter than ||, there are two alternatives. The first
                        // catches a group name reused under another group number, the second a
                        // channel name reused under the same group. Example: source 1,2,3,4 named
                        // Group A and Subgroup B. Target 1,2,5,7 named Group A clashes by the
                        // first, target 1,2,3,9 named Subgroup B by the second, and 1,2,3,4
                        // matches neither.
                        return tagaddrcomponents != null && tagaddrcomponents.Length == 4 && int.TryParse(tagaddrcomponents[0], out var cchnetaddr) && netaddress == cchnetaddr &&
                        int.TryParse(tagaddrcomponents[1], out var cchappaddr) && appaddress == cchappaddr &&
                        int.TryParse(tagaddrcomponents[2], out var cchgrpaddr) &&
                        int.TryParse(tagaddrcomponents[3], out var cchchnladdr) && tag.CBusTagmap is not null && (grpaddress != cchgrpaddr &&
                        !string.IsNullOrEmpty(tag.CBusTagmap.Group) && tag.CBusTagmap.Group.Equals(sourcetag.CBusTagmap.Group) ||
                        (grpaddress == cchgrpaddr && chnladdress != cchchnladdr &&
                         !string.IsNullOrEmpty(tag.CBusTagmap.Subgroup) && tag.CBusTagmap.Subgroup.Equals(sourcetag.CBusTagmap.Subgroup)));
                    });

            }

            if (stagaddrcomponents.Length == 5 && int.TryParse(stagaddrcomponents[0], out netaddress) && int.TryParse(stagaddrcomponents[1], out appaddress) &&
                                                int.TryParse(stagaddrcomponents[2], out grpaddress) && int.TryParse(stagaddrcomponents[3], out chnladdress) &&
                                                int.TryParse(stagaddrcomponents[4], out int subchnladdress))
            {
                return duplicatetags.Any(x => this.IsParentOrSameAddress(sourcetag, x)) ||
                    targettagmaps.Any(tag =>
                    {
                        string[] tagaddrcomponents = tag.Address.Split(CBusConstants.PATH_SEPARATOR);

                        // Adds a third alternative: the same group and channel, a different
                        // sub-channel number and the same Node name.
                        return tagaddrcomponents != null && tagaddrcomponents.Length == 5 && int.TryParse(tagaddrcomponents[0], out var cchnetaddr) && netaddress == cchnetaddr &&
                        int.TryParse(tagaddrcomponents[1], out var cchappaddr) && appaddress == cchappaddr &&
                        int.TryParse(tagaddrcomponents[2], out var cchgrpaddr) && int.TryParse(tagaddrcomponents[3], out var cchchnladdr) && int.TryParse(tagaddrcomponents[4], out var cchsubchnladdr) && tag.CBusTagmap is not null && (grpaddress != cchgrpaddr &&
                        !string.IsNullOrEmpty(tag.CBusTagmap.Group) && tag.CBusTagmap.Group.Equals(sourcetag.CBusTagmap.Group) ||
                        (grpaddress == cchgrpaddr && chnladdress != cchchnladdr &&
                        !string.IsNullOrEmpty(tag.CBusTagmap.Subgroup) && tag.CBusTagmap.Subgroup.Equals(sourcetag.CBusTagmap.Subgroup)) ||
                        (grpaddress == cchgrpaddr && chnladdress == cchchnladdr && subchnladdress != cchsubchnladdr &&
                        !string.IsNullOrEmpty(tag.CBusTagmap.Node) && tag.CBusTagmap.Node.Equals(sourcetag.CBusTagmap.Node)));
                    });

            }

            return false;
        }

        /// <summary>
        /// True when target has the same address as source or is one of its ancestors, compared
        /// component by component as text. Example: source 1,2,3 gives true with target 1,2, false
        /// with target 1,3, and false with the descendant 1,2,3,4. Because the components are text,
        /// 01 and 1 differ.
        /// </summary>
        private bool IsParentOrSameAddress(CacCBusTagmapExt source, CacCBusTagmapExt target)
        {
            if (string.IsNullOrEmpty(source?.Address) || string.IsNullOrEmpty(target?.Address)) return false;
            else if (source.Address.Equals(target.Address)) return true;

            else
            {
                string[] saddrcomponents = source.Address.Split(CBusConstants.PATH_SEPARATOR);
                string[] taddrcomponents = target.Address.Split(CBusConstants.PATH_SEPARATOR);

                if (taddrcomponents.Length < saddrcomponents.Length)
                {
                    for (int i = 0; i < taddrcomponents.Length; i++)
                    {
                        if (!saddrcomponents[i].Equals(taddrcomponents[i])) return false;
                    }

                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Compares two level arrays as sets after a length check, using LevelTag's own equality,
        /// and ignores order. Null and empty count as equal only when both sides are null or empty.
        /// Except removes duplicates, so [a, a, b] and [a, b, b] have equal lengths and no
        /// difference either way, and they count as equal.
        /// </summary>
        private bool AreLevelsEqual(LevelTag[] first, LevelTag[] second)
        {
            if ((first is null || first.Length == 0) && (second is null || second.Length == 0)) return true;

            // Reached with one side null and the other non-empty, which can never match.
            if (first is null || second is null) return false;

            if (first.Length != second.Length) return false;

            //check that each element in first is contained in second

            if (first.Except(second).Any()) return false;

            if (second.Except(first).Any()) return false;

            return true;

        }

        /// <summary>
        /// True only when the settings report local network 254, the controller returns no routing
        /// tables, and it has either no tag maps or none deeper than two components. Both GET calls
        /// use the view model's HttpClient with basic auth. Their results are kept in
        /// controllerroutingtables and controllercbustagmaps, and the tag maps are fetched only
        /// when the routing tables come back empty.
        /// </summary>
        private async Task<bool> CheckControllerInDefaultStateAsync(CBusControllerAuthenticationViewModel authenticationViewModel)
        {
            // A null view model or null settings make this false, and then both fields keep their
            // earlier values.
            if (authenticationViewModel?.CBusSettings?.Localnetwork == 254)
            {
                // Nothing here catches HTTP or JSON errors, so they reach the caller instead of
                // becoming false.
                this.controllerroutingtables = await authenticationViewModel.HttpClient.Request(CBusUtilities.GetNetworkPathSegment()).
                        WithBasicAuth(authenticationViewModel.UserName, authenticationViewModel.Password).
                        WithHeader("Content-Type", "application/json").
                        WithHeader("Accept", "application/json").GetJsonAsync<CacNetworkTag[]>();

                if (this.controllerroutingtables is null
                    || this.controllerroutingtables.Length == 0)

                {
                    this.controllercbustagmaps = await authenticationViewModel.HttpClient.Request(CBusUtilities.GetCbusTagMapsPathSegment()).
                    WithBasicAuth(authenticationViewModel.UserName, authenticationViewModel.Password).
                    WithHeader("Content-Type", "application/json").
                    WithHeader("Accept", "application/json").GetJsonAsync<CacCBusTagmapExt[]>();

                    // An application-level or network-level tag map alone still leaves the
                    // controller in its default state.
                    if (this.controllercbustagmaps is null || this.controllercbustagmaps.Length == 0 ||
                        !this.controllercbustagmaps.Any(x => x.Address.Split(CBusConstants.PATH_SEPARATOR).Length > 2))

                    {
                        return true;
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// Shows an OK/Cancel error dialog with Cancel as the default. A Cancel result cancels
        /// ControllerCancellationToken and returns true; any other result returns false.
        /// </summary>
        internal bool ConfirmExistOperation()
        {
            try
            {
                this.popupdialogactive = true;
                // A fresh, uncompleted signal is made before the dialog opens, so anything
                // awaiting it waits until the finally block completes it.
                this.popupwaitsignal = new();
                var result = dialogservice.ShowCustomDialog(Common.Confirmation, CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_CancelControllerSync,
                    CBus.Language.PropertyEditor.ControllerSyncStatusUpdateWindow_CancelControllerSyncMsg, new[] { CBus.Services.DialogButton.Ok, CBus.Services.DialogButton.Cancel },
                    CBus.Services.DialogButton.Cancel, CBus.Services.DialogType.Error);

                if (result.Reason == CBus.Services.DialogReason.Cancel)
                {
                    this.ControllerCancellationToken.Cancel();
                    return true;
                }
            }
            finally
            {
                this.popupdialogactive = false;
                // Runs even if the dialog throws, so the flag is always cleared and the signal
                // completed; TrySetResult does not throw on an already completed signal.
                this.popupwaitsignal.TrySetResult();
            }

            return false;
        }

    }
}
