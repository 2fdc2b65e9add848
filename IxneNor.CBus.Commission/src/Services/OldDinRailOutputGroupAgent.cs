/*
 * Creates the applications and groups named by an older DIN rail output unit's programming
 * parameters, when they are not already in the network model. TryCreateApplicationsAndGroupsAsync
 * resolves the services from the Splat locator, parses the unit's Application attribute and
 * creates the missing applications. It then reads a single GroupAddress attribute, and every hex
 * address in it becomes a group of the first application in the list. This agent reads no channel
 * application indexes, logic groups or extra attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

using Splat;

namespace IxneNor.CBus.Commission.Services
{
    public class OldDinRailOutputGroupAgent : BaseDinRailOutputGroupAgent
    {
        /// <summary>
        /// Name of the PP attribute that holds the unit's group addresses.
        /// </summary>
        const string GroupAddress = "GroupAddress";

        /// <summary>
        /// Assigned at the start of each TryCreateApplicationsAndGroupsAsync call, before the try
        /// block, and read by both helpers.
        /// </summary>
        private INetworkService networkservice;
        private IDeploymentQueueService deploymentqueueservice;
        private ISchedulerService schedulerservice;
        private IDialogService dialogService;

        public override async Task<IEnumerable<int>> TryCreateApplicationsAndGroupsAsync(string projectname, int networkaddress, int deviceaddress)
        {
            Log.Info($"Entered for unit: {networkaddress}/p/{deviceaddress}");

            networkservice = Locator.Current.GetService<INetworkService>();
            deploymentqueueservice = Locator.Current.GetService<IDeploymentQueueService>();
            schedulerservice = Locator.Current.GetService<ISchedulerService>();
            dialogService = Locator.Current.GetService<IDialogService>();
            IEnumerable<int> applications;
            try
            {
                // Get the available applications
                applications = await GetApplicationsAsync(projectname, networkaddress, deviceaddress);
                // Create the applications
                await TryCreateApplications(networkaddress, applications);
                // Create the dinrail output groups
                if (applications.Count() > 0)
                {
                    // Groups are created only when at least one application was parsed, because
                    // every group is placed under the first application.
                    var groups = new List<Group>();
                    var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname, networkaddress, deviceaddress, new string[] { GroupAddress });
                    // If the GroupAddress attribute is missing, no groups are created.
                    if (ppattr != null && ppattr.ContainsKey(GroupAddress))
                    {
                        // For example, "01 02 FF" gives the hex values 1, 2 and 0xFF; 0xFF is
                        // skipped.
                        string[] groupaddresses = ppattr[GroupAddress].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        foreach (var groupaddresshex in groupaddresses)
                        {
                            var groupaddress = Convert.ToInt32(groupaddresshex, 16);
                            if (groupaddress != 0xFF)
                            {
                                // An address repeated in the attribute is queued once.
                                if (!groups.Any(x => x.Address == groupaddress))
                                {
                                    var group = networkservice.LookupGroup(networkaddress, applications.ElementAt(0), groupaddress);
                                    if (group == null)
                                    {
                                        // If not, then create the group and add to the list
                                        var groupname = $"Group {groupaddress}";
                                        // Names use the decimal address, so 0x1A becomes "Group
                                        // 26", with "(1)" appended once if that name already
                                        // exists under the application.
                                        if (networkservice.GroupNameExists(networkaddress, applications.ElementAt(0), groupname))
                                        {
                                            groupname += "(1)";
                                        }
                                        // Add a new group to a list
                                        groups.Add(new Group() { Address = groupaddress, Name = groupname });
                                    }
                                }
                            }
                        }
                        // All new groups go to the first application in one call.
                        if (groups.Count > 0)
                        {
                            // Create new groups
                            await networkservice.CreateMultipleGroupsAsync(networkaddress, applications.ElementAt(0), groups);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and rethrown, so the caller sees the failure.
                Log.Error(ex, $"Failed for unit: {networkaddress}/p/{deviceaddress}");
                throw;
            }
            finally
            {
                Log.Info("Exit TryCreateApplicationsAndGroupsAsync");
            }
            // Returns the parsed list, 0xFF entries included.
            return applications;
        }

        private async Task<IEnumerable<int>> GetApplicationsAsync(string projectname, int networkaddress, int deviceaddress)
        {
            // Reads whitespace-separated hex values in their original order; the list is empty
            // when the attribute is missing.
            var applications = new List<int>();
            var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname, networkaddress, deviceaddress, new string[] { "Application" });
            var appstring = ppattr.GetValueOrDefault("Application");
            if (appstring != null)
                applications = appstring.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(s => Convert.ToInt32(s, 16)).ToList();

            return applications;
        }

        public async Task TryCreateApplications(int networkaddress, IEnumerable<int> applicationAddresses)
        {
            Log.Trace("Entered TryCreateApplications");

            string GetDefaultApplicationName(int appAddress)
            {
                var name = CBusConstants.GetFormattedApplicationName(appAddress);

                if (networkservice.ApplicationNameExists(networkaddress, name))
                {
                    name += "(1)";
                }

                return name;
            }

            // The query is deferred: the 0xFF filter, the lookups and the naming run when
            // CreateMultipleApplicationsAsync enumerates it.
            var applications = applicationAddresses
                                .Where(appaddress => appaddress != 0xFF && networkservice.LookupApplication(networkaddress, appaddress) == null)
                                .Select(x => new Models.Application() { Address = x, Name = GetDefaultApplicationName(x), Description = string.Empty });
            try
            {
                // Create applications
                await networkservice.CreateMultipleApplicationsAsync(networkaddress, applications);
            }
            catch (Exception ex)
            {
                // A failure is logged and shown in a dialog if one is available, then swallowed,
                // so group creation still runs.
                Log.Error(ex);
                if (dialogService != null) await dialogService.ShowErrorDialogAsync(Networks.Error_FailedApplicationCreation, ex.Message);
            }
            finally
            {
                Log.Trace("Exited TryCreateApplications");
            }
        }
    }
}
