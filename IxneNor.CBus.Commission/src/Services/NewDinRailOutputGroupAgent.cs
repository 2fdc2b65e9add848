/*
 * Reads a DIN rail output unit's programming parameters and creates the applications, groups and
 * levels they name that the network model does not hold yet. TryCreateApplicationsAndGroupsAsync
 * drives the run. It resolves the services from the Splat locator into fields, parses the unit's
 * application list and creates the missing applications. It then scans the channel and logic group
 * attributes into a batch of new groups for each application, creates them, and finally adds
 * groups and levels under application addresses 202 and 203. Each step checks the model with
 * LookupApplication, LookupGroup or LookupLevel first, so items that already exist are not added
 * again. GetExtraAttributesWithValue separately reports the unit's CBusPowerSupplyControl setting
 * through a CGate PP session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.CGate;
using IxneNor.CBus.Services;

using Splat;

namespace IxneNor.CBus.Commission.Services
{
    public class NewDinRailOutputGroupAgent : BaseDinRailOutputGroupAgent
    {
        /// <summary>
        /// Also used as the radix in the Convert.ToInt32 calls below, so every group, application
        /// and action value is parsed as hexadecimal; changing this channel count would change how
        /// those values are read. Channel attributes are numbered 0 to 15.
        /// </summary>
        const int MAX_CHANNEL_NUMBER = 16;
        /// <summary>
        /// Logic group attributes are numbered 1 to 4 inclusive, unlike the channel attributes,
        /// which start at 0.
        /// </summary>
        const int MAX_LOGICGROUP_NUMBER = 4;

        /// <summary>
        /// These fields are assigned only at the start of TryCreateApplicationsAndGroupsAsync, and
        /// the private helpers read them, so that method must run before the helpers; each call
        /// fetches them again from the locator.
        /// </summary>
        private INetworkService networkservice;
        private IDeploymentQueueService deploymentqueueservice;
        private ISchedulerService schedulerservice;
        private IDialogService dialogService;

        public override async Task<IEnumerable<int>> TryCreateApplicationsAndGroupsAsync(string projectname, int networkaddress, int deviceaddress)
        {
            Log.Info($"Entered for unit: {networkaddress}/p/{deviceaddress}");
            IEnumerable<int> applications;
            try
            {
                networkservice = Locator.Current.GetService<INetworkService>();
                deploymentqueueservice = Locator.Current.GetService<IDeploymentQueueService>();
                schedulerservice = Locator.Current.GetService<ISchedulerService>();
                dialogService = Locator.Current.GetService<IDialogService>();
                // Batch of groups to create, keyed by application address. Each list holds
                // distinct group addresses, so an address named by several channels is created
                // once.
                var groups = new Dictionary<int, List<Group>>();
                // Get the available applications
                applications = await GetApplicationsAsync(projectname, networkaddress, deviceaddress);
                // First look for the new outputs group logic attributes
                // Create the applications
                await TryCreateApplications(networkaddress, applications);
                // Get the new output groups
                for (int index = 0; index < MAX_CHANNEL_NUMBER; index++)
                {
                    // For channel 0 the attributes are Ch0AppIndexForGroupAddress, which gives a
                    // position in the parsed application list, and Ch0GroupAddress, which gives
                    // the group address.
                    var appindexattr = $"Ch{index}AppIndexForGroupAddress";
                    var groupattr = $"Ch{index}GroupAddress";
                    var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname, networkaddress, deviceaddress, new string[] { appindexattr, groupattr });

                    // Both attributes must come back; otherwise the channel is skipped.
                    if (ppattr != null && ppattr.Count == 2)
                    {
                        // The characters of the index attribute are reversed and its spaces
                        // removed before DataHelper.ConvertToInteger turns the result into a list
                        // position.
                        var appindex = DataHelper.ConvertToInteger(DataHelper.GetStringWithoutSpace(ppattr[appindexattr].Reverse()), 2);
                        var groupadrr = Convert.ToInt32(ppattr[groupattr], MAX_CHANNEL_NUMBER);
                        // The index picks by position from the list built by GetApplicationsAsync,
                        // so it must be below that list's count. For example, with applications
                        // [56, 255], index 1 gives 0xFF and the channel is ignored; a group
                        // address of 0xFF is ignored in the same way.
                        if (appindex < applications.Count() && applications.ElementAt(appindex) != 0xFF && groupadrr != 0xFF)
                        {
                            var appaddrr = applications.ElementAt(appindex);
                            var group = networkservice.LookupGroup(networkaddress, appaddrr, groupadrr);
                            // Only groups that are missing from the network model are queued;
                            // existing groups keep their names.
                            if (group == null)
                            {
                                // If not, then create the group and add to the list
                                var groupname = string.Format(Networks.Group_DefaultLightingGroupName, groupadrr);
                                // The name check looks at groups already in the network model and
                                // appends "(1)" a single time.
                                if (networkservice.GroupNameExists(networkaddress, appaddrr, groupname))
                                {
                                    groupname += "(1)";
                                }
                                // Add a new group to a list
                                if (groups.ContainsKey(appaddrr) && !groups[appaddrr].Any(x => x.Address == groupadrr))
                                {
                                    groups[appaddrr].Add(new Group() { Address = groupadrr, Name = groupname });
                                }
                                else if (!groups.ContainsKey(appaddrr))
                                {
                                    groups[appaddrr] = new List<Group>() { new Group() { Address = groupadrr, Name = groupname } };
                                }
                            }
                        }
                    }
                }
                // Get the new logic groups
                for (int index = 1; index <= MAX_LOGICGROUP_NUMBER; index++)
                {
                    var appindexattr = $"LogicGA{index}Variable";
                    var groupattr = $"LogicGA{index}";
                    var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname, networkaddress, deviceaddress, new string[] { appindexattr, groupattr });

                    if (ppattr != null && ppattr.Count == 2)
                    {
                        // Only the first two characters of the space-stripped variable attribute
                        // form the index. For example, "03 00" becomes "0300" and then "03".
                        // Unlike in the channel loop, the string is not reversed.
                        var appindexstring = string.Concat(DataHelper.GetStringWithoutSpace(ppattr[appindexattr]).TakeWhile((x, y) => y < 2));
                        var appindex = DataHelper.ConvertToInteger(appindexstring, 2);
                        var groupadrr = Convert.ToInt32(ppattr[groupattr], MAX_CHANNEL_NUMBER);
                        // From here the checks and batching match the channel loop and use the
                        // same dictionary, so a group named by both a channel and a logic group is
                        // queued once.
                        if (appindex < applications.Count() && applications.ElementAt(appindex) != 0xFF && groupadrr != 0xFF)
                        {
                            var appaddrr = applications.ElementAt(appindex);
                            var group = networkservice.LookupGroup(networkaddress, appaddrr, groupadrr);
                            if (group == null)
                            {
                                // If not, then create the group and add to the list
                                var groupname = string.Format(Networks.Group_DefaultLightingGroupName, groupadrr);
                                if (networkservice.GroupNameExists(networkaddress, appaddrr, groupname))
                                {
                                    groupname += "(1)";
                                }
                                // Add a new group to a list
                                if (groups.ContainsKey(appaddrr) && !groups[appaddrr].Any(x => x.Address == groupadrr))
                                {
                                    groups[appaddrr].Add(new Group() { Address = groupadrr, Name = groupname });
                                }
                                else if (!groups.ContainsKey(appaddrr))
                                {
                                    groups[appaddrr] = new List<Group>() { new Group() { Address = groupadrr, Name = groupname } };
                                }
                            }
                        }
                    }
                }
                // Makes one CreateMultipleGroupsAsync call for each application address in the
                // batch.
                if (groups.Count > 0)
                {
                    // Create new groups
                    foreach (var keypair in groups)
                    {
                        await networkservice.CreateMultipleGroupsAsync(networkaddress, keypair.Key, keypair.Value);
                    }
                }
                // Create the TriggerGroup, Microbridge FW1.7.6.43 ++)
                await CreateTriggerApplicationGroupAction(projectname, networkaddress, deviceaddress);
                // Create the EnableGroup, Microbridge FW1.7.6.43 ++)
                await CreateEnableApplicationGroup(projectname, networkaddress, deviceaddress);
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so the caller sees the failure and no
                // application list is returned.
                Log.Error(ex, $"Failed for unit: {networkaddress}/p/{deviceaddress}");
                throw;
            }
            finally
            {
                Log.Info("Exit TryCreateApplicationsAndGroupsAsync");
            }
            // Returns the parsed application list as read, 0xFF entries included, not just the
            // applications that were created.
            return applications;
        }
        // This method will add the TriggerGroup, Microbridge FW1.7.6.43 ++)
        private async Task CreateTriggerApplicationGroupAction(string projectname, int networkaddress, int deviceaddress)
        {
            // Ensures application 202 exists and creates any missing groups named by the three
            // trigger group attributes. It then creates the action levels named by the two error
            // reporting selectors under the ErrorReportingTriggerGroup group.
            var groups = new List<Group>();
            // Create the application
            await TryCreateApplications(networkaddress, new int[] { 202 });
            // All three attributes must be returned before any group or action is created; the
            // application creation above happens either way.
            var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname, networkaddress, deviceaddress, new string[] { "MeasurementRequestTriggerGroup", "MeasurementClearTriggerGroup", "ErrorReportingTriggerGroup" });
            if (ppattr != null && ppattr.Count == 3)
            {
                // Loads application 202's existing groups into the model before LookupGroup and
                // GroupNameExists are checked.
                await networkservice.LoadGroupsForApplicationAsync(networkaddress, 202);
                foreach (var attrib in ppattr)
                {
                    // Each attribute value is a hex group address; if two attributes hold the same
                    // address, it is queued once.
                    var groupadrr = Convert.ToInt32(attrib.Value, MAX_CHANNEL_NUMBER);
                    if (groupadrr != 0xFF)
                    {
                        var group = networkservice.LookupGroup(networkaddress, 202, groupadrr);
                        if (group == null)
                        {
                            // If not, then create the group and add to the list
                            var groupname = string.Format(Networks.Group_DefaultTriggerGroupName, groupadrr);
                            if (networkservice.GroupNameExists(networkaddress, 202, groupname))
                            {
                                groupname += "(1)";
                            }
                            // Add a new group to a list
                            if (!groups.Any(x => x.Address == groupadrr))
                            {
                                groups.Add(new Group() { Address = groupadrr, Name = groupname });
                            }
                        }
                    }
                }
                if (groups.Count > 0)
                {
                    await networkservice.CreateMultipleGroupsAsync(networkaddress, 202, groups);
                }
                // Create the actions
                if (ppattr.ContainsKey("ErrorReportingTriggerGroup"))
                {
                    // The action levels belong to the group named by ErrorReportingTriggerGroup
                    // and are skipped when that address is 0xFF.
                    int groupadrr = Convert.ToInt32(ppattr["ErrorReportingTriggerGroup"], MAX_CHANNEL_NUMBER);
                    if (groupadrr != 0xFF)
                    {
                        var pplevelattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname, networkaddress, deviceaddress, new string[] { "ErrorReportingResendActionSelector", "ErrorReportingAcknowledgeAllActionSelector" });
                        var levels = new List<Level>();
                        // Actions ID: 0x00 Resend / 0x01 Acknowledge all
                        if (pplevelattr != null && pplevelattr.Count == 2)
                        {
                            // Both selectors must come back. The group's existing levels are
                            // loaded first through LoadLevelsForGroupAsync, which attaches them
                            // before it returns, so LookupLevel and LevelNameExists below can see
                            // them.
                            await networkservice.LoadLevelsForGroupAsync(networkaddress, 202, groupadrr);
                            foreach (var attrib in pplevelattr)
                            {
                                var actionadrr = Convert.ToInt32(attrib.Value, MAX_CHANNEL_NUMBER);
                                // A selector value of 0x100 is skipped; any other value is used as
                                // the level address, so "01" gives level 1.
                                if (actionadrr != 0x100)
                                {
                                    // Check if action with Hex value exist under group
                                    var level = networkservice.LookupLevel(networkaddress, 202, groupadrr, actionadrr);
                                    if (level == null)
                                    {
                                        var actionname = string.Format(Networks.Level_DefaultTriggerLevelName, actionadrr);
                                        if (networkservice.LevelNameExists(networkaddress, 202, groupadrr, actionname))
                                        {
                                            actionname += "(1)";
                                        }
                                        // Add a new level to a list
                                        if (!levels.Any(x => x.Address == actionadrr))
                                        {
                                            levels.Add(new Level() { Address = actionadrr, Name = actionname });
                                        }
                                    }
                                }
                            }
                            // All new levels go to the group in a single CreateMultipleLevelsAsync
                            // call.
                            if (levels.Count > 0)
                            {
                                await networkservice.CreateMultipleLevelsAsync(networkaddress, 202, groupadrr, levels);
                            }
                        }
                    }
                }
            }
        }
        // This method will add the EnableGroup, Microbridge FW1.7.6.43 ++)
        private async Task CreateEnableApplicationGroup(string projectname, int networkaddress, int deviceaddress)
        {
            // Follows the trigger group steps for application 203 but reads two enable group
            // attributes and creates no levels.
            var groups = new List<Group>();
            // Create the application
            await TryCreateApplications(networkaddress, new int[] { 203 });
            var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname, networkaddress, deviceaddress, new string[] { "ErrorReportingEnableGroup", "WBOEnableGroup" });
            // Both attributes are required; otherwise only the application creation above takes
            // effect.
            if (ppattr != null && ppattr.Count == 2)
            {
                await networkservice.LoadGroupsForApplicationAsync(networkaddress, 203);
                foreach (var attrib in ppattr)
                {
                    var groupadrr = Convert.ToInt32(attrib.Value, MAX_CHANNEL_NUMBER);
                    if (groupadrr != 0xFF)
                    {
                        var group = networkservice.LookupGroup(networkaddress, 203, groupadrr);
                        if (group == null)
                        {
                            // If not, then create the group and add to the list
                            var groupname = string.Format(Networks.Group_DefaultEnableGroupName, groupadrr);
                            if (networkservice.GroupNameExists(networkaddress, 203, groupname))
                            {
                                groupname += "(1)";
                            }
                            // Add a new group to a list
                            if (!groups.Any(x => x.Address == groupadrr))
                            {
                                groups.Add(new Group() { Address = groupadrr, Name = groupname });
                            }
                        }
                    }
                }
                if (groups.Count > 0)
                {
                    await networkservice.CreateMultipleGroupsAsync(networkaddress, 203, groups);
                }
            }
        }
        // Get available attributes
        private async Task<IEnumerable<int>> GetApplicationsAsync(string projectname, int networkaddress, int deviceaddress)
        {
            // Parses the Application attribute as hex values separated by whitespace, so "38 FF"
            // gives [56, 255]. A missing attribute gives an empty list, and then no channel index
            // can match.
            var applications = new List<int>();
            var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname, networkaddress, deviceaddress, new string[] { "Application" });
            var appstring = ppattr.GetValueOrDefault("Application");
            if (appstring != null)
                applications = appstring.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(s => Convert.ToInt32(s, MAX_CHANNEL_NUMBER)).ToList();

            return applications;
        }
        public async Task TryCreateApplications(int networkaddress, IEnumerable<int> applicationAddresses)
        {
            Log.Trace("Entered TryCreateApplications");

            // The default name gets "(1)" appended once if an application with that name already
            // exists on the network.
            string GetDefaultApplicationName(int appAddress)
            {
                var name = CBusConstants.GetFormattedApplicationName(appAddress);

                if (networkservice.ApplicationNameExists(networkaddress, name))
                {
                    name += "(1)";
                }

                return name;
            }

            // The query is deferred, so the lookups and naming run only when
            // CreateMultipleApplicationsAsync enumerates it, inside the try. Entries of 0xFF and
            // applications already present are left out, so the sequence may be empty.
            var applications = applicationAddresses
                                .Where(appaddress => appaddress != 0xFF && networkservice.LookupApplication(networkaddress, appaddress) == null)
                                .Select(x => new Models.Application() { Address = x, Name = GetDefaultApplicationName(x), Description = string.Empty });
            try
            {
                // Create applications
                await networkservice.CreateMultipleApplicationsAsync(networkaddress, applications);
            }
            catch(Exception ex)
            {
                // A creation failure is logged and shown in a dialog when one is available, then
                // swallowed, so callers go on to create groups.
                Log.Error(ex);
                if(dialogService!=null) await dialogService.ShowErrorDialogAsync(Networks.Error_FailedApplicationCreation, ex.Message);
            }
            finally
            {
                Log.Trace("Exited TryCreateApplications");
            }
        }
        // Overridden methods from base
        public override async Task<IDictionary<string, string>> GetExtraAttributesWithValue(string projectname, int networkaddress, int deviceaddress)
        {
            // Only the power supply control setting is reported.
            var returnValues = await GetAttributeValueForSpecificDevice(projectname, networkaddress, deviceaddress);

            return returnValues;
        }
        private async Task<IDictionary<string, string>> GetAttributeValueForSpecificDevice(string projectname, int networkaddress, int deviceaddress)
        {
            var attributedict = new Dictionary<string, string>();
            try
            {
                // The PP session is disposed asynchronously when the block ends, also when an
                // exception is thrown.
                await using (var session = await this.CGate.StartDatabasePPSession(projectname, networkaddress, deviceaddress))
                {
                    // Loads the unit's parameters from //project/network/p/device, for example
                    // //P/254/p/12, before any attribute is read.
                    await this.CGate.SendPPLoadCommand(session.SessionName, $"//{projectname}/{networkaddress}/p/{deviceaddress}", false, CommandPriority.Background);

                    var pp = await this.CGate.SendPPGetCommandAsync(session.SessionName, "CBusPowerSupplyControl", CommandPriority.Background);

                    // Only the first returned value is used; a missing or empty value leaves the
                    // key out of the dictionary.
                    if (pp != null && !string.IsNullOrEmpty(pp.FirstOrDefault().Value))
                    {
                        // A value that converts to 0 is reported as "false"; any other value as
                        // "true".
                        if (PPValue.ConvertPPValueToInt(pp.FirstOrDefault().Value) == 0)
                        {
                            attributedict.Add("CBusPowerSupplyControl", "false");
                        }
                        else
                        {
                            attributedict.Add("CBusPowerSupplyControl", "true");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the caller gets whatever was collected,
                // which may be an empty dictionary.
                Log.Error("Exception GET PP command", e);
            }

            return attributedict;
        }
    }
}
