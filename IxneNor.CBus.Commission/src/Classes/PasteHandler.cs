/*
 * Pastes copied applications, groups and levels into a chosen place in a network, and pastes
 * groups or levels that come from spreadsheet data. Each paste method reads the copied addresses,
 * asks the network service which target addresses are free, and fetches the copied items. It
 * fetches them from another project, which it loads first, or from the current project. If a
 * copied address is taken, or a pasted item fails the private address or name checks, a conflict
 * window lets the user remap, cancel or continue. After a source project has been loaded, each
 * later return closes it again.
 */
using NLog;
using ReactiveUI;
using IxneNor.CBus.Commission.ViewModels;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Splat;

namespace IxneNor.CBus.Commission.Classes
{
	public sealed class PasteHandler
	{
		/// <summary>
		/// Created on first read of Log, not in the constructor.
		/// </summary>
		private Logger logger;

		private readonly INetworkService networkservice;
		private readonly IDialogService dialogservice;
		private readonly IProjectService projectservice;
		private readonly ISchedulerService schedulerservice;

		/// <summary>
		/// Each service argument is optional. Only the ones passed as null are fetched from Splat's
		/// Locator, so passing one service replaces the lookup for that service alone.
		/// </summary>
		public PasteHandler(IProjectService psvc = null, INetworkService nsvc = null, IDialogService dsvc = null, ISchedulerService ssvc = null)
		{
			networkservice = nsvc ?? Splat.Locator.Current.GetService<INetworkService>();
			projectservice = psvc ?? Splat.Locator.Current.GetService<IProjectService>();
			dialogservice = dsvc ?? Splat.Locator.Current.GetService<IDialogService>();
			schedulerservice = ssvc ?? Splat.Locator.Current.GetService<ISchedulerService>();
		}

		/// <summary>
		/// Lazily creates the NLog logger named after the runtime type's short name and reuses it
		/// on later reads.
		/// </summary>
		public Logger Log => logger ?? (logger = LogManager.GetLogger(GetType().Name));

		/// <summary>
		/// Pastes copied applications into the network at networkaddress. The range bounds the
		/// allowed target addresses and data carries the copied project, network and addresses.
		/// </summary>
		public async Task PasteApplicationsAsync(int networkaddress, Range range, CommissionPaste data)
		{
			// Starts as the copied source addresses. A remap from the conflict window replaces it,
			// but it still lists source addresses, taken from each row's Index.
			IEnumerable<int> pastedaddress = data.GetCopyAddressList();
			var availableaddresses = networkservice.GetAvailableApplicationAddresses(networkaddress);

			// Lazy query of copied addresses that are not free at the target. For example, a
			// copied application 56 pasted where 56 is already in use lands here and forces the
			// conflict window.
			var remappingaddresses = from x in pastedaddress where availableaddresses.Contains(x) == false select x;

			var network = networkservice.LookupNetwork(networkaddress);
			// A snapshot of the target's current applications, used by the name and address
			// checks.
			var existingapplications = new HashSet<Application>(from x in network.ObservableApplicationsCache.Items select x);
			IEnumerable<Application> pastedapplications = Enumerable.Empty<Application>();

			// The copy data must hold exactly one network. SingleOrDefault throws on more than
			// one, and zero gives null, so reading Address then throws.
			int copynetworkaddress = data.CBusCopyData.Project.Networks.SingleOrDefault().Address;
			// A copy from another project loads that project and asks the service for the items by
			// project name. A copy within the current project reads them from the source network's
			// cache instead.
			if (data.CBusCopyData.Project.Name != projectservice.CurrentProject.Name)
			{
				await projectservice.LoadProjectAsync(data.CBusCopyData.Project.Name);
				pastedapplications = await networkservice.GetApplicationsAsync(data.CBusCopyData.Project.Name, copynetworkaddress, pastedaddress);
			}
			else if (copynetworkaddress == networkaddress)
			{
				// Pasting a network onto itself is refused with an information dialog. No project
				// was loaded on this path, so none is closed.
				await dialogservice.ShowInformationDialogAsync(Language.Networks.Dialog_CannotPasteData, string.Format(Language.Networks.Dialog_CannotPasteMessage, Language.Networks.Network, network.TagName));
				return;
			}
			else
				pastedapplications = from x in networkservice.LookupNetwork(copynetworkaddress).ObservableApplicationsCache.Items where pastedaddress.Contains(x.Address) select x;

			// Any copied address the source no longer holds aborts the whole paste with no dialog.
			// A project loaded above is closed first.
			var missingaddresses = from x in pastedaddress where pastedapplications.Any(i => i.Address == x) == false select x;
			if (missingaddresses.Any())
			{
				if (data.CBusCopyData.Project.Name != projectservice.CurrentProject.Name)
					await projectservice.CloseProjectAsync(data.CBusCopyData.Project.Name);
				return;
			}

			// The local functions capture the existing and pasted sets so the checks can run once
			// per pasted item.
			bool isvalidapplicationname(string name) => IsValidApplicationName(name, existingapplications, pastedapplications);
			bool isvalidapplicationaddress(int address) => IsValidApplicationAddress(address, range, availableaddresses, existingapplications, pastedapplications);
			// The conflict window opens if any address needs remapping, or any pasted item fails
			// the address or name check.
			if (remappingaddresses.Any() || pastedapplications.Any(x => isvalidapplicationaddress(x.Address) == false || isvalidapplicationname(x.Name) == false))
			{
				// Existing rows are numbered by position. Pasted rows use their own address as
				// Index, so each row returned from the window still names the source address it
				// came from.
				var viewmodel = new MultipleEntryConflictViewModel(range, availableaddresses, existingapplications.Select((row, index) => new EntryRowModel(index, row.Address, row.Name)), pastedapplications.Select(row => new EntryRowModel(row.Address, row.Address, row.Name, availableaddresses)), schedulerservice, data.PasteNodeType, SecondaryWindow.PasteConflict);

				// A null result skips both branches below and pastes the original addresses
				// unchanged. Any other result first empties the address list.
				var result = await Interactions.DisplaySecondaryWindow.Handle(new SecondaryWindowArgs(SecondaryWindow.PasteConflict, viewmodel));
				if (result is not null)
					pastedaddress = Enumerable.Empty<int>();
				if (result is IEnumerable<IEntryRowModel> remappeddata)
				{
					// Index keeps the source address and Address holds the new one. For example,
					// copied 56 remapped to 57 pastes source 56 with altered data (56, 57, name).
					pastedaddress = remappeddata.Select(x => x.Index);
					data.SetAlteredData(remappeddata.Select(x => new RemappedPasteData(x.Index, x.Address, x.Name)));
				}
				else if (result is bool && (bool)result == false)
				{
					// A false result means the user cancelled. Nothing is pasted, and a loaded
					// source project is closed.
					Log.Trace("User cancelled operation PasteApplicationsAsync");
					if (data.CBusCopyData.Project.Name != projectservice.CurrentProject.Name)
						await projectservice.CloseProjectAsync(data.CBusCopyData.Project.Name);
					return;
				}
			}

			// data.AlteredData carries whatever SetAlteredData last stored, so the service can
			// apply new addresses and names.
			await networkservice.PasteApplicationsAsync(networkaddress, data.CBusCopyData.Project.Name, copynetworkaddress, pastedaddress, data.AlteredData);

			if (data.CBusCopyData.Project.Name != projectservice.CurrentProject.Name)
				await projectservice.CloseProjectAsync(data.CBusCopyData.Project.Name);
		}

		/// <summary>
		/// Same flow as the application paste, one level deeper. The target is an application
		/// inside a network, and the source network and application are read from the copy data.
		/// </summary>
		public async Task PasteGroups(int networkaddress, int applicationaddress, Range range, CommissionPaste data)
		{
			IEnumerable<int> pastedaddress = data.GetCopyAddressList();
			var availableaddresses = networkservice.GetAvailableGroupAddresses(networkaddress, applicationaddress);

			var remappingaddresses = from x in pastedaddress where availableaddresses.Contains(x) == false select x;

			var application = networkservice.LookupApplication(networkaddress, applicationaddress);
			var existinggroups = new HashSet<Group>(from x in application.ObservableGroupsCache.Items select x);

			int copynetworkaddress = data.CBusCopyData.Project.Networks.SingleOrDefault().Address;
			// The copy data must hold exactly one network with exactly one application.
			// SingleOrDefault throws on more than one, and zero leads to a null dereference.
			int copyapplicationaddress = data.CBusCopyData.Project.Networks.SingleOrDefault().Applications.SingleOrDefault().Address;
			IEnumerable<Group> pastedgroups = Enumerable.Empty<Group>();
			if (data.CBusCopyData.Project.Name != projectservice.CurrentProject.Name)
			{
				await projectservice.LoadProjectAsync(data.CBusCopyData.Project.Name);
				pastedgroups = await networkservice.GetGroupsAsync(data.CBusCopyData.Project.Name, copynetworkaddress, copyapplicationaddress, pastedaddress);
			}
			else if (copynetworkaddress == networkaddress && copyapplicationaddress == applicationaddress)
			{
				// Pasting an application's groups back into that same application is refused with
				// a dialog.
				await dialogservice.ShowInformationDialogAsync(Language.Networks.Dialog_CannotPasteData, string.Format(Language.Networks.Dialog_CannotPasteMessage, Language.Networks.Application, application.Name));
				return;
			}
			else
				pastedgroups = await networkservice.GetGroupsAsync(projectservice.CurrentProject.Name, copynetworkaddress, copyapplicationaddress, pastedaddress);

			// When the source is another location in the current project, the groups were fetched
			// through the service under the current project's name, not from a cache. A missing
			// address then aborts as for applications.
			var missingaddresses = from x in pastedaddress where pastedgroups.Any(i => i.Address == x) == false select x;
			if (missingaddresses.Any())
			{
				if (data.CBusCopyData.Project.Name != projectservice.CurrentProject.Name)
					await projectservice.CloseProjectAsync(data.CBusCopyData.Project.Name);
				return;
			}

			bool isvalidgroupname(string name) => IsValidGroupName(name, existinggroups, pastedgroups);
			bool isvalidgroupaddress(int address) => IsValidGroupAddress(address, range, availableaddresses, existinggroups, pastedgroups);
			if (remappingaddresses.Any() || pastedgroups.Any(x => isvalidgroupaddress(x.Address) == false || isvalidgroupname(x.Name) == false))
			{
				// Pasted rows are keyed by source address so the remapped rows can be passed back
				// as source indexes.
				var viewmodel = new MultipleEntryConflictViewModel(range, availableaddresses, existinggroups.Select((row, index) => new EntryRowModel(index, row.Address, row.Name)), pastedgroups.Select(row => new EntryRowModel(row.Address, row.Address, row.Name, availableaddresses)), schedulerservice, data.PasteNodeType, SecondaryWindow.PasteConflict);

				var result = await Interactions.DisplaySecondaryWindow.Handle(new SecondaryWindowArgs(SecondaryWindow.PasteConflict, viewmodel));
				if (result is not null)
					pastedaddress = Enumerable.Empty<int>();
				if (result is IEnumerable<IEntryRowModel> remappeddata)
				{
					pastedaddress = remappeddata.Select(x => x.Index);
					data.SetAlteredData(remappeddata.Select(x => new RemappedPasteData(x.Index, x.Address, x.Name)));
				}
				else if (result is bool && (bool)result == false)
				{
					Log.Trace("User cancelled operation PasteGroups");
					if (data.CBusCopyData.Project.Name != projectservice.CurrentProject.Name)
						await projectservice.CloseProjectAsync(data.CBusCopyData.Project.Name);
					return;
				}
			}

			// Pastes the chosen source group addresses plus any remapped addresses and names into
			// the target application.
			await networkservice.PasteGroupsAsync(networkaddress, applicationaddress, data.CBusCopyData.Project.Name, copynetworkaddress, copyapplicationaddress, pastedaddress, data.AlteredData);

			if (data.CBusCopyData.Project.Name != projectservice.CurrentProject.Name)
				await projectservice.CloseProjectAsync(data.CBusCopyData.Project.Name);
		}

		/// <summary>
		/// Pastes groups read from the clipboard by the network service. The groups argument is not
		/// read; the clipboard result is used instead.
		/// </summary>
		public async Task ExecutePasteExcelGroupsAsync(int networkaddress, int applicationaddress, Range range, IEnumerable<Group> groups)
		{
			var clipboardobject = networkservice.GetExcelGroupsFromClipboard(networkaddress, applicationaddress);

			// A null clipboard result means there is nothing to paste, and the method returns
			// without effect.
			if (clipboardobject is not null)
			{
				var availableaddresses = networkservice.GetAvailableGroupAddresses(networkaddress, applicationaddress);
				// Spreadsheet groups whose address is already taken at the target.
				var addressconflicts = clipboardobject.Where(y => availableaddresses.Contains(y.Address) == false);

				var application = networkservice.LookupApplication(networkaddress, applicationaddress);
				var existinggroups = new HashSet<Group>(from x in application.ObservableGroupsCache.Items select x);

				bool isvalidname(string name) => IsValidGroupName(name, existinggroups, clipboardobject);
				bool isvalidaddress(int address) => IsValidGroupAddress(address, range, availableaddresses, existinggroups, clipboardobject);
				if (addressconflicts.Any() || clipboardobject.Any(x => isvalidaddress(x.Address) == false || isvalidname(x.Name) == false))
				{
					// Spreadsheet rows are numbered by position rather than by address, because
					// they have no source project to refer back to.
					var viewmodel = new MultipleEntryConflictViewModel(range, availableaddresses, existinggroups.Select((row, index) => new EntryRowModel(index, row.Address, row.Name)), clipboardobject.Select((row, index) => new EntryRowModel(index, row.Address, row.Name, availableaddresses)), schedulerservice, CommissionPasteNodeType.Group, SecondaryWindow.PasteConflict);

					var result = await Interactions.DisplaySecondaryWindow.Handle(new SecondaryWindowArgs(SecondaryWindow.PasteConflict, viewmodel));
					if (result is not null)
						clipboardobject = Enumerable.Empty<Group>();
					// The remapped rows are turned into new Group objects that carry only Address
					// and Name, and these replace the clipboard list.
					if (result is IEnumerable<IEntryRowModel> remappeddata)
						clipboardobject = remappeddata.Select(x => new Group { Address = x.Address, Name = x.Name });
					else if (result is bool && (bool)result == false)
					{
						// A cancel returns without pasting. No project was loaded here, so nothing
						// needs closing.
						Log.Trace("User cancelled operation ExecutePasteExcelGroupsAsync");
						return;
					}
				}

				// A null window result leaves the clipboard list as it was read, and it is pasted
				// unchanged.
				await networkservice.PasteGroupsFromExcelAsync(networkaddress, applicationaddress, clipboardobject);
			}
		}

		/// <summary>
		/// Same flow as the group paste, targeting the levels of one group. Group supplies the
		/// target group's address and its name for the refusal dialog.
		/// </summary>
		public async Task PasteLevels(int networkaddress, int applicationaddress, Range range, BaseGroupRowModel group, CommissionPaste data)
		{
			IEnumerable<int> pastedaddress = data.GetCopyAddressList();
			var availableaddresses = networkservice.GetAvailableLevelAddresses(networkaddress, applicationaddress, group.Address);

			var remappingaddresses = from x in pastedaddress where availableaddresses.Contains(x) == false select x;

			// Snapshot of the target group's current levels, used by the level checks.
			var existinglevels = new HashSet<Level>(from x in networkservice.LookupGroup(networkaddress, applicationaddress, @group.Address).ObservableLevelsCache.Items select x);

			int copynetworkaddress = data.CBusCopyData.Project.Networks.SingleOrDefault().Address;
			int copyapplicationaddress = data.CBusCopyData.Project.Networks.SingleOrDefault().Applications.SingleOrDefault().Address;
			// The copy data must hold exactly one network, application and group, in a single
			// chain.
			int copygroupaddress = data.CBusCopyData.Project.Networks.SingleOrDefault().Applications.SingleOrDefault().Groups.SingleOrDefault().Address;
			IEnumerable<Level> pastedlevels = Enumerable.Empty<Level>();
			if (data.CBusCopyData.Project.Name != projectservice.CurrentProject.Name)
			{
				await projectservice.LoadProjectAsync(data.CBusCopyData.Project.Name);
				// The fetched levels are wrapped in a HashSet, so levels that compare equal under
				// Level's equality collapse into one.
				pastedlevels = new HashSet<Level>(await networkservice.GetLevelsAsync(data.CBusCopyData.Project.Name, copynetworkaddress, copyapplicationaddress, copygroupaddress, pastedaddress));
			}
			else if (copynetworkaddress == networkaddress && copyapplicationaddress == applicationaddress && copygroupaddress == group.Address)
			{
				// The refusal message takes its item wording from the lighting-type texts for the
				// target application address.
				var applicationtype = LightingTypeApplicationLocalizationFactory.GetApplicationTexts(applicationaddress);

				var result = await dialogservice.ShowInformationDialogAsync(Language.Networks.Dialog_CannotPasteData, string.Format(Language.Networks.Dialog_CannotPasteMessage, applicationtype.addmultiplegroupsname, group.Name));
				return;
			}
			else
				pastedlevels = new HashSet<Level>(await networkservice.GetLevelsAsync(data.CBusCopyData.Project.Name, copynetworkaddress, copyapplicationaddress, copygroupaddress, pastedaddress));

			// Within the current project the levels are fetched by the copy's project name, which
			// equals the current name on that branch. A missing address aborts the paste.
			var missingaddresses = from x in pastedaddress where pastedlevels.Any(i => i.Address == x) == false select x;
			if (missingaddresses.Any())
			{
				if (data.CBusCopyData.Project.Name != projectservice.CurrentProject.Name)
					await projectservice.CloseProjectAsync(data.CBusCopyData.Project.Name);
				return;
			}

			bool isvalidlevelname(string name) => IsValidLevelName(name, existinglevels, pastedlevels);
			bool isvalidleveladdress(int address) => IsValidLevelAddress(address, range, availableaddresses, existinglevels, pastedlevels);
			if (remappingaddresses.Any() || pastedlevels.Any(x => isvalidleveladdress(x.Address) == false || isvalidlevelname(x.Name) == false))
			{
				// Pasted level rows are keyed by source address, as in the other copy pastes.
				var viewmodel = new MultipleEntryConflictViewModel(range, availableaddresses, existinglevels.Select((row, index) => new EntryRowModel(index, row.Address, row.Name)), pastedlevels.Select(row => new EntryRowModel(row.Address, row.Address, row.Name, availableaddresses)), schedulerservice, data.PasteNodeType, SecondaryWindow.PasteConflict);

				var result = await Interactions.DisplaySecondaryWindow.Handle(new SecondaryWindowArgs(SecondaryWindow.PasteConflict, viewmodel));
				if (result is not null)
					pastedaddress = Enumerable.Empty<int>();
				if (result is IEnumerable<IEntryRowModel> remappeddata)
				{
					pastedaddress = remappeddata.Select(x => x.Index);
					data.SetAlteredData(remappeddata.Select(x => new RemappedPasteData(x.Index, x.Address, x.Name)));
				}
				else if (result is bool && (bool)result == false)
				{
					Log.Trace("User cancelled operation PasteLevels");
					if (data.CBusCopyData.Project.Name != projectservice.CurrentProject.Name)
						await projectservice.CloseProjectAsync(data.CBusCopyData.Project.Name);
					return;
				}
			}

			// The target group address and the source group address are both passed, so the
			// service can read from the source and write to the target.
			await networkservice.PasteLevelsAsync(networkaddress, applicationaddress, group.Address, data.CBusCopyData.Project.Name, copynetworkaddress, copyapplicationaddress, copygroupaddress, pastedaddress, data.AlteredData);

			if (data.CBusCopyData.Project.Name != projectservice.CurrentProject.Name)
				await projectservice.CloseProjectAsync(data.CBusCopyData.Project.Name);
		}

		/// <summary>
		/// Pastes a given sequence of levels into one group. It does not read the clipboard, and it
		/// never loads or closes a project.
		/// </summary>
		public async Task ExecutePasteExcelLevelsAsync(int networkaddress, int applicationaddress, int groupaddress, Range range, IEnumerable<Level> levels)
		{
			var availableaddresses = networkservice.GetAvailableLevelAddresses(networkaddress, applicationaddress, groupaddress);

			var group = networkservice.LookupGroup(networkaddress, applicationaddress, groupaddress);
			var existinglevels = new HashSet<Level>(from x in @group.ObservableLevelsCache.Items select x);

			// Incoming levels whose address is not free in the target group.
			var addressconflicts = levels.Where(y => availableaddresses.Contains(y.Address) == false);

			bool isvalidname(string name) => IsValidLevelName(name, existinglevels, levels);
			bool isvalidaddress(int address) => IsValidLevelAddress(address, range, availableaddresses, existinglevels, levels);
			if (addressconflicts.Any() || levels.Any(x => isvalidaddress(x.Address) == false || isvalidname(x.Name) == false))
			{
				// Incoming rows are numbered by position, as in the spreadsheet group paste.
				var viewmodel = new MultipleEntryConflictViewModel(range, availableaddresses, existinglevels.Select((row, index) => new EntryRowModel(index, row.Address, row.Name)), levels.Select((row, index) => new EntryRowModel(index, row.Address, row.Name, availableaddresses)), schedulerservice, CommissionPasteNodeType.Level, SecondaryWindow.PasteConflict);

				var result = await Interactions.DisplaySecondaryWindow.Handle(new SecondaryWindowArgs(SecondaryWindow.PasteConflict, viewmodel));
				if (result is not null)
					levels = Enumerable.Empty<Level>();
				if (result is IEnumerable<IEntryRowModel> remappeddata)
					levels = remappeddata.Select(x => new Level { Address = x.Address, Name = x.Name });
				else if (result is bool && (bool)result == false)
				{
					Log.Trace("User cancelled operation ExecutePasteExcelLevelsAsync");
					return;
				}

			}
			// With no conflicts, or a null window result, the levels are pasted as given.
			await networkservice.PasteLevelsFromExcelAsync(networkaddress, applicationaddress, groupaddress, levels);
		}

		/// <summary>
		/// Checks run in order and the first failure returns false. An address must lie in the
		/// range with both ends inclusive, be free, be unique among the pasted items and not be
		/// used by an existing item. For example, with range 1..10, address 10 passes and 11 fails.
		/// </summary>
		private bool IsValidApplicationAddress(int address, Range range, IEnumerable<int> availableaddresses, HashSet<Application> existingapplications, IEnumerable<Application> pastedapplications)
		{
			if (address < range.Start.Value || address > range.End.Value)
				return false;

			if (availableaddresses.Contains(address) == false)
				return false;

			// The pasted item counts itself once, so only a count above one is a clash.
			if (pastedapplications.Count(g => g.Address == address) > 1)
				return false;

			if (existingapplications.Any(x => x.Address == address))
				return false;

			return true;
		}

		/// <summary>
		/// Trimming is used only for the emptiness test. The length, format and uniqueness tests
		/// use the untrimmed name. For example, a name of only spaces fails, while " A" passes the
		/// length test at 2 characters.
		/// </summary>
		private bool IsValidApplicationName(string name, HashSet<Application> existingapplications, IEnumerable<Application> pastedapplications)
		{
			string trimmedname = name.Trim();

			if (string.IsNullOrEmpty(trimmedname))
				return false;

			// Up to 32 characters are allowed, so 32 passes and 33 fails.
			if (32 < name.Length)
				return false;

			if (CGateUtilities.IsValidCGateParameter(name) == false)
				return false;

			// Names are compared with exact, case-sensitive string equality.
			if (existingapplications.Any(g => g.Name == name))
				return false;

			if (pastedapplications.Count(g => g.Name == name) > 1)
				return false;

			return true;
		}

		/// <summary>
		/// Group version of the address rules: inclusive range, free, unique among pasted, not used
		/// by an existing group.
		/// </summary>
		private bool IsValidGroupAddress(int address, Range range, IEnumerable<int> availableaddresses, HashSet<Group> existinggroups, IEnumerable<Group> pastedgroups)
		{
			if (address < range.Start.Value || address > range.End.Value)
				return false;

			if (availableaddresses.Contains(address) == false)
				return false;

			if (pastedgroups.Count(g => g.Address == address) > 1)
				return false;

			if (existinggroups.Any(x => x.Address == address))
				return false;

			return true;
		}

		/// <summary>
		/// Group version of the name rules: non-blank after trimming, at most 32 characters, valid
		/// as a C-Gate parameter, and unique against existing and pasted groups.
		/// </summary>
		private bool IsValidGroupName(string name, HashSet<Group> existinggroups, IEnumerable<Group> pastedgroups)
		{
			string trimmedname = name.Trim();

			if (string.IsNullOrEmpty(trimmedname))
				return false;

			if (32 < name.Length)
				return false;

			if (CGateUtilities.IsValidCGateParameter(name) == false)
				return false;

			if (existinggroups.Any(g => g.Name == name))
				return false;

			if (pastedgroups.Count(g => g.Name == name) > 1)
				return false;

			return true;
		}

		/// <summary>
		/// Level version of the address rules, checked against the target group's free addresses
		/// and levels.
		/// </summary>
		private bool IsValidLevelAddress(int address, Range range, IEnumerable<int> availableaddresses, HashSet<Level> existinglevels, IEnumerable<Level> pastedlevels)
		{
			if (address < range.Start.Value || address > range.End.Value)
				return false;

			if (availableaddresses.Contains(address) == false)
				return false;

			if (pastedlevels.Count(g => g.Address == address) > 1)
				return false;

			if (existinglevels.Any(x => x.Address == address))
				return false;

			return true;
		}

		/// <summary>
		/// Level version of the name rules, with the same 32-character limit and exact-match
		/// uniqueness.
		/// </summary>
		private bool IsValidLevelName(string name, HashSet<Level> existinglevels, IEnumerable<Level> pastedlevels)
		{
			string trimmedname = name.Trim();

			if (string.IsNullOrEmpty(trimmedname))
				return false;

			if (32 < name.Length)
				return false;

			if (CGateUtilities.IsValidCGateParameter(name) == false)
				return false;

			if (existinglevels.Any(g => g.Name == name))
				return false;

			if (pastedlevels.Count(g => g.Name == name) > 1)
				return false;

			return true;
		}
	}
}
