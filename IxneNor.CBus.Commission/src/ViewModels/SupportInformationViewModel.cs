/*
 * Gathers version and runtime details into Information, which is the table shown by the support
 * view, each time the view model is activated. Rows go in this order: fixed application files,
 * C-Gate values, C-Gate API versions, then the other DLLs in the program folder. If the C-Gate
 * service is missing or a query fails, that section returns null and is skipped, and the other
 * sections still load. Copy is enabled only while Information has rows and puts the table on the
 * clipboard as JSON; Close sets DialogResult to true.
 */
#nullable enable
namespace IxneNor.CBus.Commission.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows;
    using Newtonsoft.Json;
    using ReactiveUI;
    using IxneNor.CBus.CGate.CommandApi;
    using IxneNor.CBus.Commission.Classes;
    using IxneNor.CBus.Commission.Interfaces;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Services;
    using Splat;
    /// <summary>
    /// The view model for the <see cref="Views.SupportInformationView"/>.
    /// </summary>
    public class SupportInformationViewModel : BaseViewModel
    {
        /// <summary>
        /// Gets the support information collection.
        /// </summary>
        /// <value>
        /// The support information collection.
        /// </value>
        public ObservableCollection<SupportInformation> Information { get; } = new ObservableCollection<SupportInformation>();

        /// <summary>
        /// Member cgateservice.
        /// </summary>
        private readonly ICGateService? cgateservice;

        /// <summary>
        /// Initializes a new instance of the <see cref="SupportInformationViewModel"/> class.
        /// </summary>
        /// <param name="cgatesvc">The CGate service object.</param>
        /// <param name="schedulersvc">The scheduler service.</param>
        public SupportInformationViewModel(ICGateService? cgatesvc = null, ISchedulerService? schedulersvc = null)
        {
            Log.Trace("Entered constructor(schedulersvc)");

            // Falls back to the Splat locator when no service is passed. The result can still be
            // null, and both C-Gate loaders check for that before they query.
            this.cgateservice = cgatesvc ?? Locator.Current.GetService<ICGateService>();

            // Data loads only on activation, not in the constructor. ConfigureAwait(true) keeps
            // the work on the UI context, where the bound Information collection is changed.
            this.WhenActivated(async (disposable) => await this.ViewModelActivated(disposable).ConfigureAwait(true));

            this.Close = ReactiveCommand.Create(this.ExecuteClose);

            // Enablement follows Information.Count. DistinctUntilChanged stops the same true value
            // from being pushed again for every row that is added.
            var canCopyUpdate = this.WhenAnyValue(x => x.Information.Count)
                .Select(count => count > 0)
                .DistinctUntilChanged();
            this.Copy = ReactiveCommand.Create(this.ExecuteCopy, canCopyUpdate);

            Log.Trace("Exited constructor(schedulersvc)");
        }

        /// <summary>
        /// Dialog result
        /// Nulllable boolean
        /// </summary>
        private bool? dialogresult;

        /// <summary>
        /// Gets or sets the dialog result.
        /// </summary>
        /// <value>
        /// The dialog result.
        /// </value>
        public bool? DialogResult
        {
            get => this.dialogresult;
            // RaiseAndSetIfChanged raises PropertyChanged only when the value really changes, so
            // setting true a second time has no effect.
            set => this.RaiseAndSetIfChanged(ref this.dialogresult, value);
        }

        /// <summary>
        /// Loads the API versions.
        /// </summary>
        public async Task<IList<SupportInformation>?> LoadApiVersionsAsync()
        {
            Log.Trace("Entered LoadApiVersionsAsync");
            try
            {
                // Returns null rather than an empty list, so the caller adds nothing for this
                // section.
                if (this.cgateservice == null)
                {
                    Log.Debug("Member cgateservice is null");
                    return null;
                }

                // Each key and value pair in the reply becomes one row in the CGateApiVersions
                // category.
                var result = await this.cgateservice.SendApiVerCommandAsync();
                if (result != null)
                {
                    IList<SupportInformation> versions = new List<SupportInformation>();
                    foreach (var version in result)
                    {
                        versions.Add(new SupportInformation(SupportCategory.CGateApiVersions, version.Key, version.Value));
                    }

                    return versions;
                }

                return null;
            }
            catch(Exception ex)
            {
                // The error is logged and null is returned, so activation goes on with the
                // remaining sections.
                Log.Error(ex, "Error in LoadApiVersionsAsync");
                return null;
            }
            finally
            {
                Log.Trace("Exited LoadApiVersionsAsync");
            }
        }

        /// <summary>
        /// Loads the C-Bus commission file information.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <returns>The primary application file information.</returns>
        private IList<SupportInformation> LoadApplicationFileInfo(string folder)
        {
            Log.Trace("Entered LoadApplicationFileInfo");
            try
            {
                // Nine fixed rows. The executable row uses the running application's version, and
                // each DLL row reads the version of that file in folder; folder already ends with
                // a separator.
                IList<SupportInformation> versions = new List<SupportInformation>()
                {
                    new SupportInformation(SupportCategory.Application, "CBus.Commission.exe", CommonData.GetApplicationVersion(true)),
                    new SupportInformation(SupportCategory.Application, "CBus.Commission.dll", CommonData.GetAssemblyVersion(Path.Combine(folder, "CBus.Commission.dll"), true)),
                    new SupportInformation(SupportCategory.Application, "CBus.CGate.dll", CommonData.GetAssemblyVersion(Path.Combine(folder, "CBus.CGate.dll"), true)),
                    new SupportInformation(SupportCategory.Application, "CBus.Core.dll", CommonData.GetAssemblyVersion(Path.Combine(folder, "CBus.Core.dll"), true)),
                    new SupportInformation(SupportCategory.Application, "CBus.Language.dll", CommonData.GetAssemblyVersion(Path.Combine(folder, "CBus.Language.dll"), true)),
                    new SupportInformation(SupportCategory.Application, "CBus.Models.dll", CommonData.GetAssemblyVersion(Path.Combine(folder, "CBus.Models.dll"), true)),
                    new SupportInformation(SupportCategory.Application, "CBus.PropertyEditor.dll", CommonData.GetAssemblyVersion(Path.Combine(folder, "CBus.PropertyEditor.dll"), true)),
                    new SupportInformation(SupportCategory.Application, "CBus.Quartz.dll", CommonData.GetAssemblyVersion(Path.Combine(folder, "CBus.Quartz.dll"), true)),
                    new SupportInformation(SupportCategory.Application, "CBus.Services.dll", CommonData.GetAssemblyVersion(Path.Combine(folder, "CBus.Services.dll"), true)),
                };
                return versions;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
            finally
            {
                Log.Trace("Exited LoadApplicationFileInfo");
            }
        }

        /// <summary>
        /// Loads the assembly file information.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <returns>The primary assembly file information.</returns>
        private IList<SupportInformation> LoadAssemblyFileInfo(string folder)
        {
            Log.Trace("Entered LoadAssemblyFileInfo");
            try
            {
                IList<SupportInformation> versions = new List<SupportInformation>();
                // Only the top level of folder is searched, because EnumerateFiles with a pattern
                // alone does not recurse.
                var files = Directory.EnumerateFiles(folder, "*.dll");
                foreach (var file in files)
                {
                    if (!file.StartsWith("IxneNor.CBus"))
                    {
                        // Rows go straight into Information, and the returned list stays empty, so
                        // the caller's loop over it adds nothing. The row name is the bare file
                        // name, for example "Newtonsoft.Json" from a full path ending in
                        // "Newtonsoft.Json.dll".
                        this.Information.Add(new SupportInformation(SupportCategory.Assemblies, Path.GetFileNameWithoutExtension(file), CommonData.GetAssemblyVersion(file, true)));
                    }
                }

                return versions;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
            finally
            {
                Log.Trace("Exited LoadAssemblyFileInfo");
            }
        }

        /// <summary>
        /// Loads the C-Gate information asynchronous.
        /// </summary>
        public async Task<IList<SupportInformation>?> LoadCGateInformationAsync()
        {
            Log.Trace("Entered LoadCGateInformationAsync");
            try
            {
                if (this.cgateservice == null)
                {
                    Log.Debug("Member cgateservice is null");
                    return null;
                }

                // Returned even when empty, for example when none of the four keys comes back.
                IList<SupportInformation> result = new List<SupportInformation>();

                // Each query is separate; a reply that is null or lacks its key only drops that
                // one row.
                var info = await this.cgateservice.SendGetCommandAsync("cgate", "Version", CommandPriority.Low);

                if (info != null && info.Any(x => x.Key == "Version"))
                {
                    result.Add(new SupportInformation(SupportCategory.CGate, "Version", info["Version"]));
                }

                info = await this.cgateservice.SendGetCommandAsync("cgate", "MemoryMaximum", CommandPriority.Low);

                if (info != null && info.Any(x => x.Key == "MemoryMaximum"))
                {
                    // Converts bytes to whole megabytes by integer division: 268435456 / 1048576 =
                    // 256, and any remainder is cut off. A value that is not numeric makes
                    // long.Parse throw, and the catch below then returns null for the whole C-Gate
                    // section.
                    var maxmemory = long.Parse(info["MemoryMaximum"]) / 1048576;
                    result.Add(new SupportInformation(SupportCategory.CGate, "Maximum Memory (MB)", $"{maxmemory}"));
                }

                info = await this.cgateservice.SendGetCommandAsync("cgate", "MemoryUsed", CommandPriority.Low);

                if (info != null && info.Any(x => x.Key == "MemoryUsed"))
                {
                    var usedmemory = long.Parse(info["MemoryUsed"]) / 1048576;
                    result.Add(new SupportInformation(SupportCategory.CGate, "Memory Used (MB)", $"{usedmemory}"));
                }

                // This query reads from the "vm" object rather than "cgate".
                info = await this.cgateservice.SendGetCommandAsync("vm", "Java.Version", CommandPriority.Low);

                if (info != null && info.Any(x => x.Key == "Java.Version"))
                {
                    result.Add(new SupportInformation(SupportCategory.CGate, "Java Version", info["Java.Version"]));
                }

                return result;
            }
            catch(Exception ex)
            {
                Log.Error(ex);
                return null;
            }
            finally
            {
                Log.Trace("Exited LoadCGateInformationAsync");
            }
        }

        /// <summary>
        /// Views the model activated.
        /// </summary>
        /// <param name="disposable">The disposable.</param>
        private async Task ViewModelActivated(Action<IDisposable>? disposable)
        {
            Log.Trace("Entered ViewModelActivated");

            try
            {
                // When there is no activation callback, nothing is loaded and Information keeps
                // its previous contents.
                if (disposable == null)
                {
                    Log.Debug("Parameter disposable is null");
                    return;
                }

                // The folder of the entry assembly, with a trailing separator appended.
                var folder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.DirectorySeparatorChar.ToString();
                // Clearing first stops rows from being duplicated when the view is activated
                // again.
                this.Information.Clear();

                var values = this.LoadApplicationFileInfo(folder);
                if (values != null)
                {
                    foreach (var value in values)
                    {
                        this.Information.Add(value);
                    }
                }

                // ConfigureAwait(true) resumes on the UI context before Information is changed.
                values = await this.LoadCGateInformationAsync().ConfigureAwait(true);
                if (values != null)
                {
                    foreach (var value in values)
                    {
                        this.Information.Add(value);
                    }
                }

                values = await this.LoadApiVersionsAsync().ConfigureAwait(true);
                if (values != null)
                {
                    foreach (var value in values)
                    {
                        this.Information.Add(value);
                    }
                }

                // LoadAssemblyFileInfo has already added its rows itself; this loop only adds
                // whatever list it returns.
                values = this.LoadAssemblyFileInfo(folder);
                if (values != null)
                {
                    foreach (var value in values)
                    {
                        this.Information.Add(value);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception here stops the remaining sections, while rows added before it stay
                // in Information.
                Log.Error(ex);
            }
            finally
            {
                Log.Trace("Exited ViewModelActivated");
            }
        }

        /// <summary>
        /// Gets the close command..
        /// </summary>
        /// <value>
        /// The close command.
        /// </value>
        public ReactiveCommand<Unit, Unit> Close { get; private set; }

        /// <summary>
        /// Executes the close.
        /// </summary>
        private void ExecuteClose()
        {
            Log.Trace("Entered ExecuteClose");
            // The view can watch for this change; the other commands do not reset it.
            this.DialogResult = true;
            Log.Debug($"{nameof(this.DialogResult)} = {this.DialogResult}");
            Log.Trace("Exited ExecuteClose");
        }

        /// <summary>
        /// Gets the Copy command.
        /// </summary>
        /// <value>
        /// The Copy command.
        /// </value>
        public ReactiveCommand<Unit, Unit> Copy { get; private set; }

        /// <summary>
        /// Executes the copy command.
        /// </summary>
        public void ExecuteCopy()
        {
            Log.Trace("Entered ExecuteCopy");

            try
            {
                // Serializes every row as indented JSON. A failure here, including the clipboard
                // being unavailable, is logged and not rethrown.
                string result = JsonConvert.SerializeObject(this.Information, Newtonsoft.Json.Formatting.Indented);
                Clipboard.SetText(result);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            Log.Trace("Exited ExecuteCopy");
        }
    }
}
