/*
 * Creates network applications and groups from a DALI unit's configuration.
 * TryCreateApplicationsAndGroupsAsync resolves its services and opens a DALI session for the unit.
 * It then reads the proxy extended parameters as JSON and takes the four lighting application
 * slots from them. It passes those slots to TryCreateApplications, which adds the ones not yet on
 * the network. After that it builds any missing groups from the logic group list and creates them
 * one application at a time. The service fields are assigned only inside
 * TryCreateApplicationsAndGroupsAsync, so the other methods need it to have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using IxneNor.CBus.Language;
using IxneNor.CBus.Core;
using IxneNor.CBus.CGate.CommandApi;
using System.Threading.Tasks;
using IxneNor.CBus.Models;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.Services;
using Splat;
using IxneNor.CBus.Commission.Interfaces;

using static IxneNor.CBus.Core.CBusConstants;

namespace IxneNor.CBus.Commission.Services;

/// <summary>
/// Defines the <see cref="DaliDinRailOutputGroupAgent" />
/// </summary>
public class DaliDinRailOutputGroupAgent : BaseDinRailOutputGroupAgent
{
	/// <summary>
	/// Defines the networkservice
	/// </summary>
	INetworkService networkservice;

	/// <summary>
	/// Defines the deploymentqueueservice
	/// </summary>
	IDeploymentQueueService deploymentqueueservice;

	/// <summary>
	/// Defines the schedulerservice
	/// </summary>
	ISchedulerService schedulerservice;

	/// <summary>
	/// Defines the dialogService
	/// </summary>
	IDialogService dialogService;

	/// <summary>
	/// Defines the cgateservice
	/// </summary>
	public ICGateService cgateservice;

	/// <summary>
	/// Defines the livenetworkservice
	/// </summary>
	ILiveNetworkService livenetworkservice;




	/// <summary>
	/// The TryCreateApplicationsAndGroupsAsync
	/// </summary>
	/// <param name="projectname">The projectname<see cref="string"/></param>
	/// <param name="networkaddress">The networkaddress<see cref="int"/></param>
	/// <param name="deviceaddress">The deviceaddress<see cref="int"/></param>
	/// <returns>The <see cref="Task{IEnumerable{int}}"/></returns>
	public override async Task<IEnumerable<int>> TryCreateApplicationsAndGroupsAsync(string projectname, int networkaddress, int deviceaddress)
	{
		Log.Info($"Entered TryCreateApplicationsAndGroupsAsync");
		IEnumerable<int> applications = null;

		try
		{

			// These fields are assigned here on every call. TryCreateApplications reads
			// networkservice and dialogService, and GetApplicationsAsync reads
			// deploymentqueueservice.
			networkservice = Locator.Current.GetService<INetworkService>();
			deploymentqueueservice = Locator.Current.GetService<IDeploymentQueueService>();
			schedulerservice = Locator.Current.GetService<ISchedulerService>();
			dialogService = Locator.Current.GetService<IDialogService>();
			cgateservice = Locator.Current.GetService<ICGateService>();
			livenetworkservice = Locator.Current.GetService<ILiveNetworkService>();

			var groups = new Dictionary<int, List<Group>>();
			// The session must be loaded before its generated name is used for the get command
			// below.
			await livenetworkservice.TryCreateLoadDaliSession(networkaddress, deviceaddress, true, false);
			var sessionid = cgateservice.GenerateDaliSessionName(projectname, networkaddress, deviceaddress);

			var json = await cgateservice.SendDaliGetCommandAsync(sessionid, "cdg/extParams/proxy");
			var data = DaliJsonConvert.DeserializeObject<DaliExtParamProxyResponse>(json);

			// When the response or its lighting applications are missing, nothing is created and
			// the method returns null.
			if (data?.LightingApplications != null)
			{
				// The order of the slots matters, because a logic group's ApplicationIndex selects
				// a slot by position, 0 to 3.
				applications = new[]
				{
						data.LightingApplications.App1, data.LightingApplications.App2,
						data.LightingApplications.App3, data.LightingApplications.App4
				};

				await TryCreateApplications(networkaddress, applications);
				if (data.LogicGroups != null)
				{
					for (var i = 0; i < data.LogicGroups.Length; i++)
					{
						var appindex = data.LogicGroups[i].ApplicationIndex;
						var groupaddress = data.LogicGroups[i].GroupAddress;
						// The value 255 marks an unused slot or group address. An index of 4 or
						// more is skipped because only four slots exist.
						if (appindex < applications.Count() && applications.ElementAt(appindex) != 255 && groupaddress != 255)
						{

							var appaddrr = applications.ElementAt(appindex);
							var lookupgroup = networkservice.LookupGroup(networkaddress, appaddrr, groupaddress);
							// Only groups not already on the network are collected.
							if (lookupgroup == null)
							{
								var groupname = $"Group {groupaddress}";
								// A clash with an existing name adds "(1)" once, and the new name
								// is not checked again.
								if (networkservice.GroupNameExists(networkaddress, appaddrr, groupname))
								{
									groupname += "(1)";
								}
								// Groups are keyed by application address. A repeated group
								// address under the same application keeps the first entry.
								if (groups.ContainsKey(appaddrr) && !groups[appaddrr].Any(x => x.Address == groupaddress))
								{
									groups[appaddrr].Add(new Group { Address = groupaddress, Name = groupname });
								}
								else if (!groups.ContainsKey(appaddrr))
								{
									groups[appaddrr] = new List<Group>() { new Group() { Address = groupaddress, Name = groupname } };
								}
							}
						}
					}
					if (groups.Count > 0)
					{
						foreach (var item in groups)
						{
							// One bulk create is made for each application.
							await networkservice.CreateMultipleGroupsAsync(networkaddress, item.Key, item.Value);
						}
					}
				}

			}
		}
		catch (CommandException e)
		{
			// Only CommandException is logged here before it is rethrown. Other exceptions
			// propagate without being logged, although the exit message is still written.
			Log.Error(e);
			throw;
		}
		finally
		{
			Log.Info($"Exit TryCreateApplicationsAndGroupsAsync");
		}

		// The returned sequence keeps all four slots, including any 255 entries.
		return applications;
	}

	/// <summary>
	/// Reads the unit's "Application" attribute as whitespace-separated hex values. For example,
	/// "38 CA" becomes [56, 202]. A missing attribute gives an empty list.
	/// </summary>
	private async Task<IEnumerable<int>> GetApplicationsAsync(string projectname, int networkaddress, int deviceaddress)
	{
		var applications = new List<int>();
		var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname, networkaddress, deviceaddress, new[] { "Application" });
		var appstring = ppattr.GetValueOrDefault("Application");

		if (appstring != null)
			applications = appstring.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(s => Convert.ToInt32(s, 16)).ToList();

		return applications;
	}

	/// <summary>
	/// The TryCreateApplications
	/// </summary>
	/// <param name="networkaddress">The networkaddress<see cref="int"/></param>
	/// <param name="applicationAddresses">The applicationAddresses<see cref="IEnumerable{int}"/></param>
	public async Task TryCreateApplications(int networkaddress, IEnumerable<int> applicationAddresses)
	{
		Log.Trace("Entered TryCreateApplications");

		string CreateApplicationName(int appAddress)
		{
			var appName = GetFormattedApplicationName(appAddress);

			if (networkservice.ApplicationNameExists(networkaddress, appName))
			{
				appName += "(1)";
			}
			return appName;
		}

		// The query is deferred. The lookups and name checks run when
		// CreateMultipleApplicationsAsync enumerates it, which happens inside the try below.
		var applications = applicationAddresses
			.Where(appaddress => appaddress != 255 && networkservice.LookupApplication(networkaddress, appaddress) == null)
			.Select(x => new Application { Address = x, Name = CreateApplicationName(x), Description = string.Empty });

		try
		{
			await networkservice.CreateMultipleApplicationsAsync(networkaddress, applications);
		}
		catch (Exception ex)
		{
			Log.Error(ex);
			// A creation failure is shown to the user instead of being thrown, so the caller
			// continues on to group creation.
			await dialogService?.ShowErrorDialogAsync(Networks.Error_FailedApplicationCreation, ex.Message);
		}
		finally
		{
			Log.Trace("Exited TryCreateApplications");
		}
	}
	/// <summary>
	/// The GetValidAttributes
	/// </summary>
	/// <returns>The <see cref="List{string}"/></returns>
	protected override List<string> GetValidAttributes()
	{
		// Extends the base attribute list with ClockGenEnable.
		var attr = base.GetValidAttributes();
		attr.AddRange(new[] {
				"ClockGenEnable"
			});
		return attr;
	}
}
