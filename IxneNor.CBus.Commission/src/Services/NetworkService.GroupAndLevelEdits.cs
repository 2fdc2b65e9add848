/*
 * Edits the groups and levels of a C-Bus project through the CGate connection and keeps the
 * service's in-memory group and level model in step with what was written. Most methods
 * range-check their addresses first: network, application and group must be within 0–254, and
 * level within 0–255. Methods that talk to CGate call CheckCGateConnection, send database read,
 * create, copy, set or delete commands, and then save the project. After the save they reload or
 * patch the local model. The creation methods read what already exists and skip taken addresses.
 * PasteLevelsAsync deletes occupied destinations before copying, while PasteLevelsFromExcelAsync
 * turns clashes into renames. Two clipboard methods write a selection of level addresses as JSON
 * and read spreadsheet text into Level objects.
 */
namespace IxneNor.CBus.Commission.Services;

#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

using Clipboard = System.Windows.Clipboard;
using DataFormats = System.Windows.DataFormats;
using Group = IxneNor.CBus.Models.Group;

#endregion

public partial class NetworkService : BaseDataService, INetworkService
{
    #region Public Methods and Operators

    /// <summary>Creates a new group.</summary>
    /// <param name="networkaddress">The network address. Expected to be within 0,254.</param>
    /// <param name="applicationaddress">The application address. Expected to be within 0,254.</param>
    /// <param name="groups">The groups. Cannot be null.</param>
    public async Task CreateMultipleGroupsAsync(int networkaddress,
                                                int applicationaddress,
                                                IEnumerable<Group> groups)
    {
        // The entry trace runs before validation, and the exit trace sits in the finally block. A
        // call rejected by a range check therefore logs only the entry, while one that gets into
        // the try block logs its exit even when a CGate command throws.
        this.Log.Trace("Entered CreateMultipleGroupsAsync");

        // All arguments are checked before any CGate traffic, so bad input fails without leaving a
        // partial set of groups in the project.
        if ((networkaddress < 0)
            || (networkaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(networkaddress),
                                                  networkaddress,
                                                  $"{nameof(networkaddress)} should be within 0 and 254");
        }

        if ((applicationaddress < 0)
            || (applicationaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(applicationaddress),
                                                  applicationaddress,
                                                  $"{nameof(applicationaddress)} should be within 0 and 254");
        }

        // A null collection is rejected. An empty one passes, creates nothing and, because
        // saverequired stays false, causes no save or reload.
        if (groups == null)
        {
            throw new ArgumentNullException(nameof(groups));
        }

        try
        {
            this.CheckCGateConnection();

            // Reads every group currently under this network and application in the project named
            // by this.ProjectName, so that addresses already in use can be skipped.
            var response =
                await this.CGate
                          .SendDBGetArrayCommandAsync(
                                                      $"//{this.ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Group");

            var groupsread = new Dictionary<string, Group>();
            // MapResponseToGroups fills groupsread from the array response. Only its Values are
            // read below, and the dictionary keys play no part in the duplicate check.
            MapResponseToGroups(response, groupsread);

            bool saverequired = false;
            // Each incoming group is compared only by address, and only against the snapshot read
            // above. A group whose address already exists is skipped even if its name differs, so
            // existing names are never changed here.
            foreach (Group group in groups)
            {
                if (groupsread.Values.Any(x => x.Address == group.Address))
                {
                    continue;
                }

                // When the group has no CustomProperties the null-conditional yields null, and the
                // group is created without custom properties.
                var customs = group.CustomProperties?.ObservableCustomPropertiesCache.Items;
                string grouppath = await this._CreateGroupAsync(networkaddress: networkaddress,
                                                                applicationaddress: applicationaddress,
                                                                group.Address,
                                                                group.Name,
                                                                customs);
                saverequired = true;
            }

            // Saving and reloading happen only if at least one group was created. Example: with
            // groups 1 and 2 in CGate and incoming groups 2 and 3, only 3 is created, then the
            // project is saved and the application's groups are reloaded. If the incoming groups
            // are only 1 and 2, nothing is sent.
            if (saverequired)
            {
                await this.CGate.SendProjectSaveAsync(this.ProjectName);
                await this.LoadGroupsForApplicationAsync(networkaddress, applicationaddress);
            }
        }
        finally
        {
            this.Log.Trace("Exited CreateMultipleGroupsAsync");
        }
    }

    /// <summary>Deletes groups.</summary>
    /// <param name="networkaddress">The network address. Expected to be within 0,254.</param>
    /// <param name="applicationaddress">The application address. Expected to be within 0,254.</param>
    /// <param name="groupaddresses">.The group addresses. Should be greater than -1.</param>
    public async Task DeleteGroupsAsync(int networkaddress,
                                        int applicationaddress,
                                        IEnumerable<int> groupaddresses)
    {
        this.Log.Trace("Entered DeleteGroupsAsync");

        // Only the collection itself is checked here. Neither the network and application
        // addresses nor the individual group addresses are range-checked.
        if (groupaddresses == null)
        {
            throw new ArgumentNullException(nameof(groupaddresses));
        }

        try
        {
            this.CheckCGateConnection();

            foreach (int groupaddress in groupaddresses)
            {
                // One delete command is sent per group, addressed by the short
                // network/application/group path, which carries no project name.
                string path =
                    $"{networkaddress}/{applicationaddress}/{groupaddress}";
                await this.CGate.SendDBDeleteCommandAsync(path);
            }

            // The save and the reload of the application's groups run unconditionally, even when
            // groupaddresses was empty.
            await this.CGate.SendProjectSaveAsync(this.ProjectName);
            await this.LoadGroupsForApplicationAsync(networkaddress, applicationaddress);
        }
        finally
        {
            this.Log.Trace("Exited DeleteGroupsAsync");
        }
    }

    /// <summary>Creates a new level.</summary>
    /// <remarks>Groups have network, application, group, and level addresses.</remarks>
    /// <param name="networkaddress">The network address. Expected to be within 0,254.</param>
    /// <param name="applicationaddress">The application address. Expected to be within 0,254.</param>
    /// <param name="groupaddress">The group address. Expected to be within 0,254.</param>
    /// <param name="leveladdress">The level address. Expected to be within 0,255.</param>
    /// <param name="levelname">The level name. This is the level name that will
    /// be displayed in the Test mode. Cannot be null.</param>
    public async Task CreateLevelAsync(int networkaddress,
                                       int applicationaddress,
                                       int groupaddress,
                                       int leveladdress,
                                       string levelname)
    {
        this.Log.Trace("Entered CreateLevelAsync");

        // Only the name is validated in this method. The addresses go to _CreateLevelAsync as
        // given.
        if (levelname == null)
        {
            throw new ArgumentNullException(nameof(levelname));
        }

        try
        {
            this.CheckCGateConnection();
            // Unlike CreateMultipleLevelsAsync, there is no read of existing levels here, so no
            // check is made that leveladdress is free before it is created.
            await this
                 ._CreateLevelAsync(networkaddress,
                                    applicationaddress,
                                    groupaddress,
                                    leveladdress,
                                    levelname);
            await this.CGate.SendProjectSaveAsync(this.ProjectName);
            // Instead of reloading from CGate, the local group is patched by adding one Level with
            // the new address and name. If LookupGroup finds no such group in the local model,
            // only CGate and the saved project change.
            if (this.LookupGroup(networkaddress,
                                 applicationaddress,
                                 groupaddress) is Group group)
            {
                group.AddLevel(new Level {
                                             Address = leveladdress,
                                             Name = levelname
                                         });
            }
        }
        finally
        {
            this.Log.Trace("Exited CreateLevelAsync");
        }
    }

    /// <summary>Copies the levels to clipboard.</summary>
    /// <param name="networkaddress">The network address. Expected to be within 0,254.</param>
    /// <param name="applicationaddress">The application address. Expected to be within 0,254.</param>
    /// <param name="groupaddress">The group address. Expected to be within 0,254.</param>
    /// <param name="leveladdresses">The level addresses. All addresses expected to be within 0,255.</param>
    public void CopyLevelsToClipboard(int networkaddress,
                                      int applicationaddress,
                                      int groupaddress,
                                      IEnumerable<int> leveladdresses)
    {
        this.Log.Trace("Entered CopyLevelsToClipboard");

        // All checks run before the clipboard is touched, so any invalid argument leaves the
        // current clipboard contents unchanged.
        if ((networkaddress < 0)
            || (networkaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(networkaddress),
                                                  networkaddress,
                                                  $"{nameof(networkaddress)} should be within 0 and 254");
        }

        if ((applicationaddress < 0)
            || (applicationaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(applicationaddress),
                                                  applicationaddress,
                                                  $"{nameof(applicationaddress)} should be within 0 and 254");
        }

        if ((groupaddress < 0)
            || (groupaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(groupaddress),
                                                  groupaddress,
                                                  $"{nameof(groupaddress)} should be within 0 and 254");
        }

        if (leveladdresses == null)
        {
            throw new ArgumentNullException(nameof(leveladdresses));
        }

        // leveladdresses is enumerated twice, once here for validation and again by the Select
        // below when ToArray runs. Every address is checked before anything is built, and the
        // first out-of-range one throws.
        foreach (int leveladdress in leveladdresses)
        {
            if ((leveladdress < 0)
                || (leveladdress > 255))
            {
                throw new ArgumentOutOfRangeException(
                                                      nameof(leveladdress),
                                                      leveladdress,
                                                      $"{nameof(leveladdress)} should be within 0 and 255");
            }
        }

        // Each clipboard level carries only its address. No names or other level properties are
        // copied.
        IEnumerable<DOLevel> levels =
            leveladdresses
               .Select(x => new DOLevel { Address = x });
        // Builds a single-path tree of one project, one network, one application and one group
        // holding the selected levels, with NodeType marking the content as levels. The project
        // name comes from projectservice.CurrentProject.Name rather than from this.ProjectName.
        var data = new CBusDataObject {
                                          Project =
                                              new DOProject {
                                                                Name = this.projectservice.CurrentProject.Name,
                                                                Networks = new[] {
                                                                                     new DONetwork {
                                                                                                       Address =
                                                                                                           networkaddress,
                                                                                                       Applications =
                                                                                                           new[] {
                                                                                                               new DOApplication {
                                                                                                                                     Address =
                                                                                                                                         applicationaddress,
                                                                                                                                     Groups =
                                                                                                                                         new[] {
                                                                                                                                             new DOGroup {
                                                                                                                                                             Address =
                                                                                                                                                                 groupaddress,
                                                                                                                                                             Levels =
                                                                                                                                                                 levels.ToArray()
                                                                                                                                                         }
                                                                                                                                         }
                                                                                                                                 }
                                                                                                           }
                                                                                 }
                                                                                 }
                                                            },
                                          NodeType = CBusNodeType.Level
                                      };

        // The tree is serialized as indented JSON, and that same string is stored under three of
        // the four clipboard formats below.
        string serializeddata =
            System.Text.Json.JsonSerializer
                  .Serialize(data, new System.Text.Json.JsonSerializerOptions
                                       { WriteIndented = true });

        // The payload is offered in several forms. The JSON string is stored under the string type
        // and under OemText, the live CBusDataObject under the Serializable format, and the JSON
        // again under the custom "CBusLevel" format, which a reader can look for to recognise
        // level data.
        var clipboarddata = new DataObject();
        clipboarddata.SetData(typeof(string), serializeddata);
        clipboarddata.SetData(DataFormats.Serializable, data);
        clipboarddata.SetData(DataFormats.OemText, serializeddata);
        clipboarddata.SetData("CBusLevel",
                              serializeddata);
        // Clipboard.SetDataObject replaces whatever is on the clipboard. WPF clipboard calls need
        // an STA thread, such as the UI thread.
        Clipboard.SetDataObject(clipboarddata);
        this.Log.Trace("Exited CopyLevelsToClipboard");
    }

    /// <summary>Gets levels. <paramref name="networkaddress" />,
    /// <paramref name="applicationaddress" />, and <paramref name="groupaddress" />
    /// are used to construct a path with which to query the levels.
    /// If <paramref name="sourcelevelsaddresses" /> is provided, it will
    /// filter the returned tags.</summary>
    /// <param name="networkaddress">The network address. Expected to be within 0,254.</param>
    /// <param name="applicationaddress">The application address. Expected to be within 0,254.</param>
    /// <param name="groupaddress">The group address. Expected to be within 0,254.</param>
    /// <param name="sourcelevelsaddresses">The source levels addresses. Leave null to fetch all levels.
    /// If not null all addresses should be within 0,255.</param>
    /// <returns>A task with the result being an enumerable of levels.</returns>
    public async Task<IEnumerable<Level>> GetLevelsAsync(string projectname,
                                                         int networkaddress,
                                                         int applicationaddress,
                                                         int groupaddress,
                                                         IEnumerable<int>?
                                                             sourcelevelsaddresses = null)
    {
        // Unlike the other methods here, this one queries the project given by projectname rather
        // than this.ProjectName, so it can read levels from another project.
        this.Log.Trace("Entered GetLevelsAsync");

        if ((networkaddress < 0)
            || (networkaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(networkaddress),
                                                  networkaddress,
                                                  $"{nameof(networkaddress)} should be within 0 and 254");
        }

        if ((applicationaddress < 0)
            || (applicationaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(applicationaddress),
                                                  applicationaddress,
                                                  $"{nameof(applicationaddress)} should be within 0 and 254");
        }

        if ((groupaddress < 0)
            || (groupaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(groupaddress),
                                                  groupaddress,
                                                  $"{nameof(groupaddress)} should be within 0 and 254");
        }

        // A null filter is replaced by an empty list, and an empty list means "no filter" at the
        // Any check below. Passing an empty collection therefore also returns every level.
        if (sourcelevelsaddresses == null)
        {
            sourcelevelsaddresses = new List<int>();
        }

        foreach (int leveladdress in sourcelevelsaddresses)
        {
            if ((leveladdress < 0)
                || (leveladdress > 255))
            {
                throw new ArgumentOutOfRangeException(
                                                      nameof(leveladdress),
                                                      leveladdress,
                                                      $"{nameof(leveladdress)} should be within 0 and 255");
            }
        }

        try
        {
            this.CheckCGateConnection();

            // Reads all levels of the one group. MapResponseToLevels then fills a dictionary whose
            // Values are the result.
            var response =
                await this.CGate
                          .SendDBGetArrayCommandAsync(
                                                      $"//{projectname}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Group[Address={groupaddress}]/Level");

            var levels = new Dictionary<string, Level>();
            MapResponseToLevels(response, levels);
            // Example: with levels 0, 1 and 2 in the group and a filter of {1, 5}, only level 1 is
            // returned. Address 5 is simply absent from the result, and no error is raised.
            if (sourcelevelsaddresses.Any())
            {
                // Where is deferred, so the filter runs only when the caller enumerates the
                // result, after the exit trace has been written. The sourcelevelsaddresses
                // collection is captured and read at that time.
                return levels.Values.Where(x => sourcelevelsaddresses.Contains(x.Address));
            }

            return levels.Values;
        }
        finally
        {
            this.Log.Trace("Exited GetLevelsAsync");
        }
    }

    /// <summary>Pastes the dataitems in the
    /// <paramref name="destinationremapped" /> collection address in the
    /// application  <paramref name="applicationaddress" />, group
    /// <paramref name="groupaddress" /> as provided by the
    /// <paramref name="sourceprojectname" />, <paramref name="sourcenetworkaddress" />,
    /// <paramref name="sourceapplicationaddress" />, and <paramref name="sourcegroupaddress" />.
    /// </summary>
    public async Task PasteLevelsAsync(int networkaddress,
                                       int applicationaddress,
                                       int groupaddress,
                                       string sourceprojectname,
                                       int sourcenetworkaddress,
                                       int sourceapplicationaddress,
                                       int sourcegroupaddress,
                                       IEnumerable<int> sourcelevelsaddresses,
                                       IEnumerable<RemappedPasteData>
                                           destinationremapped)
    {
        // This method has no try/finally, so the exit trace at the end is written only when the
        // paste completes without an exception.
        this.Log.Trace("Entered PasteLevelsAsync");

        if ((networkaddress < 0)
            || (networkaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(networkaddress),
                                                  networkaddress,
                                                  $"{nameof(networkaddress)} should be within 0 and 254");
        }

        if ((applicationaddress < 0)
            || (applicationaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(applicationaddress),
                                                  applicationaddress,
                                                  $"{nameof(applicationaddress)} should be within 0 and 254");
        }

        if ((groupaddress < 0)
            || (groupaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(groupaddress),
                                                  groupaddress,
                                                  $"{nameof(groupaddress)} should be within 0 and 254");
        }

        // A null, empty or whitespace-only source project name is reported as
        // ArgumentNullException.
        if (string.IsNullOrWhiteSpace(sourceprojectname))
        {
            throw new ArgumentNullException(nameof(sourceprojectname));
        }

        if ((sourcenetworkaddress < 0)
            || (sourcenetworkaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(sourcenetworkaddress),
                                                  sourcenetworkaddress,
                                                  $"{nameof(sourcenetworkaddress)} should be within 0 and 254");
        }

        if ((sourceapplicationaddress < 0)
            || (sourceapplicationaddress >
                254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(sourceapplicationaddress),
                                                  sourceapplicationaddress,
                                                  $"{nameof(sourceapplicationaddress)} should be within 0 and 254");
        }

        if ((sourcegroupaddress < 0)
            || (sourcegroupaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(sourcegroupaddress),
                                                  sourcegroupaddress,
                                                  $"{nameof(sourcegroupaddress)} should be within 0 and 254");
        }

        // The source addresses are validated in full before the remap entries, and both are
        // validated before any CGate call.
        if (sourcelevelsaddresses == null)
        {
            throw new ArgumentNullException(nameof(sourcelevelsaddresses));
        }

        foreach (int sourceaddress in sourcelevelsaddresses)
        {
            if ((sourceaddress < 0)
                || (sourceaddress > 255))
            {
                throw new ArgumentOutOfRangeException(
                                                      nameof(sourceaddress),
                                                      sourceaddress,
                                                      $"{nameof(sourceaddress)} should be within 0 and 255");
            }
        }

        if (destinationremapped == null)
        {
            throw new ArgumentNullException(nameof(destinationremapped));
        }

        // Every remap entry is validated, including entries whose SourceAddress is not among
        // sourcelevelsaddresses and which are therefore ignored later. Each entry needs both
        // addresses in 0–255 and a non-blank tag name.
        foreach (RemappedPasteData destinationdata in destinationremapped)
        {
            if ((destinationdata
                    .SourceAddress < 0)
                || (destinationdata
                       .SourceAddress > 255))
            {
                throw new ArgumentOutOfRangeException(
                                                      nameof(destinationdata
                                                                 .SourceAddress),
                                                      destinationdata.SourceAddress,
                                                      $"{nameof(destinationdata.SourceAddress)} should be within 0 and 255");
            }

            if ((destinationdata
                    .DestinationAddress < 0)
                || (destinationdata
                       .DestinationAddress >
                    255))
            {
                throw new ArgumentOutOfRangeException(
                                                      nameof(destinationdata
                                                                 .DestinationAddress),
                                                      destinationdata
                                                         .DestinationAddress,
                                                      $"{nameof(destinationdata.DestinationAddress)} should be within 0 and 255");
            }

            if (string.IsNullOrWhiteSpace(destinationdata.DestinationTagName))
            {
                throw new ArgumentNullException(nameof(destinationdata
                                                           .DestinationTagName));
            }
        }

        this.CheckCGateConnection();

        // Free level addresses in the destination group. A remap target outside this set is
        // treated as already occupied.
        IEnumerable<int> availableaddresses =
            this.GetAvailableLevelAddresses(networkaddress,
                                            applicationaddress,
                                            groupaddress);
        // Collects destination addresses that would clash: entries that are actually pasted,
        // because their source is selected, and whose destination address is not free. This query
        // is lazy and is evaluated both by Any and again inside DeleteLevelsAsync.
        IEnumerable<int> occupiedAddress =
            destinationremapped
               .Where(i => sourcelevelsaddresses.Contains(i.SourceAddress)
                           && !availableaddresses.Contains(i.DestinationAddress))
               .Select(x => x.DestinationAddress);

        // DeleteLevelsAsync sends one delete per clashing address, then saves and reloads the
        // group itself, before any copy below is sent.
        if (occupiedAddress.Any())
        {
            // The address to be pasted onto already exists in the destination. Delete
            // the level first to add it again.
            await this.DeleteLevelsAsync(networkaddress,
                                         applicationaddress,
                                         groupaddress,
                                         occupiedAddress);
        }

        // Only remap entries for selected sources take part. Each of these copies its level to a
        // chosen address and tag name.
        IEnumerable<RemappedPasteData> reformattedaddress =
            destinationremapped.Where(x => sourcelevelsaddresses.Contains(x.SourceAddress));
        foreach (RemappedPasteData item in reformattedaddress)
        {
            // The source is the full short path of one source level in the source project. The
            // destination is the group path in this project, followed by the new address as text
            // and the new tag name.
            await this.CGate.SendDBCopySafeCommandAsync(
                                                        $"//{sourceprojectname}/{sourcenetworkaddress}/{sourceapplicationaddress}/{sourcegroupaddress}/{item.SourceAddress}",
                                                        $"//{this.ProjectName}/{networkaddress}/{applicationaddress}/{groupaddress}",
                                                        item.DestinationAddress.ToString(),
                                                        item.DestinationTagName);
        }

        // Selected sources that have no remap entry are copied with the two-argument form, which
        // passes no destination address or tag name. Example: with sources {1, 2, 3} and remap
        // entries 1→10 "A" and 4→11 "B", level 1 is copied to 10 as "A", levels 2 and 3 go through
        // this loop, and the entry for 4 is ignored.
        foreach (int copysource in sourcelevelsaddresses.Where(x => !reformattedaddress
                                                                       .Select(a => a
                                                                                  .SourceAddress)
                                                                       .Contains(x)))
        {
            await this.CGate.SendDBCopySafeCommandAsync(
                                                        $"//{sourceprojectname}/{sourcenetworkaddress}/{sourceapplicationaddress}/{sourcegroupaddress}/{copysource}",
                                                        $"//{this.ProjectName}/{networkaddress}/{applicationaddress}/{groupaddress}");
        }

        // A single save covers all the copies, and the group's levels are then reloaded so the
        // local model shows the pasted levels.
        await this.CGate.SendProjectSaveAsync(this.ProjectName);
        await this.LoadLevelsForGroupAsync(networkaddress,
                                           applicationaddress,
                                           groupaddress);
        this.Log.Trace("Exited PasteLevelsAsync");
    }

    /// <summary>
    /// Returns null when the clipboard has no CSV text, when that text is empty, or when any
    /// exception occurs. Otherwise it returns a list, which may be empty if no line parsed. The
    /// levels are only built in memory, and nothing is sent to CGate.
    /// </summary>
    public IEnumerable<Level>? GetExcelLevelsFromClipboard(
        int networkaddress,
        int applicationaddress,
        int groupaddress)
    {
        if ((networkaddress < 0)
            || (networkaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(networkaddress),
                                                  networkaddress,
                                                  $"{nameof(networkaddress)} should be within 0 and 254");
        }

        if ((applicationaddress < 0)
            || (applicationaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(applicationaddress),
                                                  applicationaddress,
                                                  $"{nameof(applicationaddress)} should be within 0 and 254");
        }

        if ((groupaddress < 0)
            || (groupaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(groupaddress),
                                                  groupaddress,
                                                  $"{nameof(groupaddress)} should be within 0 and 254");
        }

        try
        {
            // Only the comma-separated-value text format is read. Plain text on the clipboard is
            // ignored, and null is returned.
            if (!Clipboard.ContainsText(TextDataFormat.CommaSeparatedValue))
            {
                return null;
            }

            string data = Clipboard.GetText(TextDataFormat.CommaSeparatedValue);
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            var levels = new List<Level>();
            // Each line becomes one candidate level. A trailing newline yields an empty final
            // item, which ParseLevelFromCSVString turns into null and which is then skipped.
            string[] levelitems = data.Split(Environment.NewLine);
            // Takes one free address per line, enough for every line to be name-only. ToList makes
            // a mutable list that the parser shrinks as addresses are used.
            var availableaddresses =
                this.GetAvailableLevelAddresses(networkaddress,
                                                applicationaddress,
                                                groupaddress)
                    .Take(levelitems.Count()).ToList();
            // Select is lazy, so lines are parsed one at a time in order, and each removal affects
            // the following lines. Example: with free addresses [0, 1, 2] and the lines "Off",
            // "1,Dim" and "On", "Off" gets 0, "1,Dim" takes 1 and removes it, and "On" gets 2.
            foreach (Level? level in
                     levelitems.Select(item =>
                                           this
                                              .ParseLevelFromCSVString(item,
                                                   availableaddresses)))
            {
                if (level is null)
                {
                    continue;
                }

                levels.Add(level);
            }

            return levels;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Turns one spreadsheet row into a Level, drawing from the shared list of free addresses. It
    /// returns null for an empty line, a null list, or a row that does not have one or two cells.
    /// </summary>
    private Level? ParseLevelFromCSVString(string item,
                                         List<int> availableaddresses)
    {
        Level? level = null;
        if (string.IsNullOrEmpty(item) || availableaddresses is null)
        {
            return level;
        }

        // The split does no quote handling, so a name containing a comma produces three or more
        // cells, and the row is dropped as null.
        string[] split = item.Split(",");
        // This is the next free address for a name-only row. If the list is already empty,
        // FirstOrDefault gives 0.
        int address = availableaddresses.FirstOrDefault();

        // Rows with any cell count other than 1 or 2 fall through with level still null.
        switch (split.Length)
        {
            case 1:
                // A single cell is taken whole as the name and placed at the first free address.
                // That address is removed so the next name-only row receives the following one.
                level = new Level() { Address = address, Name = item };
                availableaddresses.Remove(address);
                break;
            case 2:
                string first = split.First();
                string last = split.Last();
                // A two-cell row with either cell empty is dropped. In that case no address is
                // consumed from the list.
                if (string.IsNullOrEmpty(last) || string.IsNullOrEmpty(first))
                {
                    break;
                }

                // Convert.ToInt32 throws on non-numeric text such as a header cell, and on numbers
                // too large for an int. The caller's catch turns either case into a null result
                // for the whole paste. The parsed address is not range-checked, and it is removed
                // from the free addresses so a later name-only line cannot take it.
                address = Convert.ToInt32(first);
                availableaddresses.Remove(address);
                level = new Level() { Address = address, Name = last };
                break;
        }

        return level;
    }

    /// <summary>
    /// Writes levels parsed from the spreadsheet into one group. Addresses already in use are
    /// renamed in place, and free addresses are created as new levels.
    /// </summary>
    public async Task PasteLevelsFromExcelAsync(int networkaddress,
                                                int applicationaddress,
                                                int groupaddress,
                                                IEnumerable<Level> levels)
    {
        this.Log.Trace("Entered PasteLevelsFromExcelAsync");

        if ((networkaddress < 0)
            || (networkaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(networkaddress),
                                                  networkaddress,
                                                  $"{nameof(networkaddress)} should be within 0 and 254");
        }

        if ((applicationaddress < 0)
            || (applicationaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(applicationaddress),
                                                  applicationaddress,
                                                  $"{nameof(applicationaddress)} should be within 0 and 254");
        }

        if ((groupaddress < 0)
            || (groupaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(groupaddress),
                                                  groupaddress,
                                                  $"{nameof(groupaddress)} should be within 0 and 254");
        }

        if (levels == null)
        {
            throw new ArgumentNullException(nameof(levels));
        }

        try
        {
            this.CheckCGateConnection();
            // Free addresses in the target group. This set decides, for each incoming level,
            // whether it becomes a rename or a creation.
            IEnumerable<int> availableaddresses =
                this.GetAvailableLevelAddresses(networkaddress,
                                                applicationaddress,
                                                groupaddress);
            // Groups the levels by whether their address is taken. The key true means the address
            // is occupied, so the level is renamed; the key false means it is free, so the level
            // is created. Example: with free addresses {3, 4} and incoming levels 2 and 3, level 2
            // goes under true and level 3 under false.
            var occupiedAddress = levels.ToLookup(i => !availableaddresses.Contains(i.Address));
            // A lookup built from a non-empty collection always has at least one key. With no
            // levels, both branches are skipped, but the save and reload below still run.
            if (occupiedAddress.Any())
            {
                if (occupiedAddress.Contains(true))
                {
                    // EditLevelAsync validates, sets the TagName, saves and may reload for each
                    // level in turn. Renaming N levels therefore costs N saves in addition to the
                    // final save below.
                    foreach (Level? item in occupiedAddress[true])
                    {
                        await this.EditLevelAsync(networkaddress,
                                                          applicationaddress,
                                                          groupaddress,
                                                          item.Address,
                                                          item.Name);
                    }
                }

                if (occupiedAddress.Contains(false))
                {
                    // CreateMultipleLevelsAsync rereads the group from CGate and skips any address
                    // that already exists, then saves if it created anything.
                    await this.CreateMultipleLevelsAsync(networkaddress,
                                                         applicationaddress,
                                                         groupaddress,
                                                         occupiedAddress[false]);
                }
            }

            // This final save and reload happen even when every level was handled by the calls
            // above.
            await this.CGate.SendProjectSaveAsync(this.ProjectName);
            await this.LoadLevelsForGroupAsync(networkaddress,
                                               applicationaddress,
                                               groupaddress);
        }
        finally
        {
            this.Log.Trace("Exited PasteLevelsFromExcelAsync");
        }
    }

    /// <summary>Edits a level. Generally this is due to the name being changed.</summary>
    /// <param name="networkaddress">The network address. Expected to be within 0,254.</param>
    /// <param name="applicationaddress">The application address. Expected to be within 0,254.</param>
    /// <param name="groupaddress">The group address. Expected to be within 0,254.</param>
    /// <param name="leveladdress">The level address. Expected to be within 0,255.</param>
    /// <param name="updatedName">The updated name of the level.</param>
    public async Task EditLevelAsync(int networkaddress,
                                     int applicationaddress,
                                     int groupaddress,
                                     int leveladdress,
                                     string updatedName)
    {
        this.Log.Trace("Entered EditLevelAsync");

        // The name is checked before the addresses. A null, empty or whitespace-only name is
        // reported as ArgumentNullException.
        if (string.IsNullOrWhiteSpace(updatedName))
        {
            throw new ArgumentNullException(nameof(updatedName));
        }

        if ((networkaddress < 0)
            || (networkaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(networkaddress),
                                                  networkaddress,
                                                  $"{nameof(networkaddress)} should be within 0 and 254");
        }

        if ((applicationaddress < 0)
            || (applicationaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(applicationaddress),
                                                  applicationaddress,
                                                  $"{nameof(applicationaddress)} should be within 0 and 254");
        }

        if ((groupaddress < 0)
            || (groupaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(groupaddress),
                                                  groupaddress,
                                                  $"{nameof(groupaddress)} should be within 0 and 254");
        }

        if ((leveladdress < 0)
            || (leveladdress > 255))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(leveladdress),
                                                  leveladdress,
                                                  $"{nameof(leveladdress)} should be within 0 and 255");
        }

        try
        {
            this.CheckCGateConnection();

            // Reads the single level record. Its keys are property paths, and the OID is found
            // among them by matching.
            var response =
                await this.CGate
                          .SendDBGetCommandAsync(
                                                 $"//{this.ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Group[Address={groupaddress}]/Level[Address={leveladdress}]");

            // Picks the first key whose "propertyname" capture under
            // RegexApplicationGroupLevelPath is exactly "OID". Its value identifies the level
            // object in the project database.
            string levelPathKey =
                response.Keys.FirstOrDefault(key => RegexApplicationGroupLevelPath
                                                            .Match(key)
                                                            .Groups["propertyname"]
                                                            .Value
                                                    == "OID");

            string levelOid = response[levelPathKey];
            if (string.IsNullOrEmpty(levelOid))
            {
                // An empty OID stops the edit before anything is written, so no TagName is set and
                // no save happens.
                throw new ObjectValueNotFoundException(nameof(levelOid));
            }

            // The level is addressed by object id in the form //project/!oid, and only its TagName
            // property is changed. Its address and other properties stay as they are.
            string levelpath = "//" + this.ProjectName + "/!" + levelOid;
            await this.CGate.SendDBSetCommandAsync(levelpath + "/TagName", updatedName);

            await this.CGate.SendProjectSaveAsync(this.ProjectName);

            // The group's levels are reloaded only when LookupGroup finds the group in the local
            // model. Otherwise the change exists only in CGate and the saved project.
            if (this.LookupGroup(networkaddress,
                                 applicationaddress,
                                 groupaddress) is Group group)
            {
                await this.LoadLevelsForGroupAsync(networkaddress,
                                                  applicationaddress,
                                                  groupaddress);
            }
        }
        finally
        {
            this.Log.Trace("Exited EditLevelAsync");
        }
    }

    /// <summary>Adds the provided list of <paramref name="levels" /> to CGate.</summary>
    /// <param name="networkaddress">The network address. Expected to be within 0,254.</param>
    /// <param name="applicationaddress">The application address. Expected to be within 0,254.</param>
    /// <param name="groupaddress">The group address. Expected to be within 0,254.</param>
    /// <param name="levels">.The list of level items. Cannot be null.</param>
    public async Task CreateMultipleLevelsAsync(int networkaddress,
                                                int applicationaddress,
                                                int groupaddress,
                                                IEnumerable<Level> levels)
    {
        this.Log.Trace("Entered CreateMultipleLevelsAsync");

        if ((networkaddress < 0)
            || (networkaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(networkaddress),
                                                  networkaddress,
                                                  $"{nameof(networkaddress)} should be within 0 and 254");
        }

        if ((applicationaddress < 0)
            || (applicationaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(applicationaddress),
                                                  applicationaddress,
                                                  $"{nameof(applicationaddress)} should be within 0 and 254");
        }

        if ((groupaddress < 0)
            || (groupaddress > 254))
        {
            throw new ArgumentOutOfRangeException(
                                                  nameof(groupaddress),
                                                  groupaddress,
                                                  $"{nameof(groupaddress)} should be within 0 and 254");
        }

        if (levels == null)
        {
            throw new ArgumentNullException(nameof(levels));
        }

        try
        {
            this.CheckCGateConnection();

            // Reads the group's existing levels once. The loop below checks against this snapshot
            // and does not add the levels it creates to it.
            var response =
                await this.CGate
                          .SendDBGetArrayCommandAsync(
                                                      $"//{this.ProjectName}/Project/Network[Address={networkaddress}]/Application[Address={applicationaddress}]/Group[Address={groupaddress}]/Level");

            var levelsread = new Dictionary<string, Level>();
            MapResponseToLevels(response, levelsread);

            bool saverequired = false;
            foreach (Level level in levels)
            {
                // Levels are matched by address only. An existing address is skipped even if its
                // name differs, so names are not updated here.
                if (levelsread.Values.Any(x => x.Address == level.Address))
                {
                    continue;
                }

                await this._CreateLevelAsync(networkaddress: networkaddress,
                                             applicationaddress: applicationaddress,
                                             groupaddress: groupaddress,
                                             leveladdress: level.Address,
                                             name: level.Name);
                saverequired = true;
            }

            if (saverequired)
            {
                await this.CGate.SendProjectSaveAsync(this.ProjectName);
            }

            // The group is also reloaded when nothing was created but some requested level is
            // missing from the local model. Example: if level 4 already exists in CGate but was
            // never loaded locally, it is skipped and not saved, yet the reload brings it into the
            // model.
            if (saverequired || levels.Any(level =>
                                               this.LookupLevel(networkaddress: networkaddress,
                                                   applicationaddress: applicationaddress,
                                                   groupaddress: groupaddress,
                                                   leveladdress: level.Address)
                                              is null))
            {
                await this.LoadLevelsForGroupAsync(networkaddress: networkaddress,
                                                   applicationaddress:
                                                   applicationaddress,
                                                   groupaddress: groupaddress);
            }
        }
        finally
        {
            this.Log.Trace("Exited CreateMultipleLevelsAsync");
        }
    }

    /// <summary>Deletes levels.</summary>
    /// <param name="networkaddress">The network address. Expected to be within 0,254.</param>
    /// <param name="applicationaddress">The application address. Expected to be within 0,254.</param>
    /// <param name="groupaddress">The group address. Expected to be within 0,254.</param>
    /// <param name="leveladdresses">The level addresses. Cannot be null.</param>
    public async Task DeleteLevelsAsync(int networkaddress,
                                        int applicationaddress,
                                        int groupaddress,
                                        IEnumerable<int> leveladdresses)
    {
        this.Log.Trace("Entered DeleteLevelsAsync");

        // Only the collection is checked. The network, application, group and level addresses are
        // not range-checked in this method.
        if (leveladdresses == null)
        {
            throw new ArgumentNullException(nameof(leveladdresses));
        }

        try
        {
            this.CheckCGateConnection();

            foreach (int leveladdress in leveladdresses)
            {
                // One delete command is sent per level, addressed by the short
                // network/application/group/level path, which carries no project name.
                string path =
                    $"{networkaddress}/{applicationaddress}/{groupaddress}/{leveladdress}";
                await this.CGate.SendDBDeleteCommandAsync(path);
            }

            // The save and the reload of the group's levels run even when leveladdresses was
            // empty. PasteLevelsAsync relies on this reload happening before it starts copying.
            await this.CGate.SendProjectSaveAsync(this.ProjectName);
            await this.LoadLevelsForGroupAsync(networkaddress,
                                               applicationaddress,
                                               groupaddress);
        }
        finally
        {
            this.Log.Trace("Exited DeleteLevelsAsync");
        }
    }

    #endregion
}
