using ReactiveUI;
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using IxneNor.CBus.Core;
    using IxneNor.CBus.Language;
    using IxneNor.CBus.PropertyEditor.Editors;
    using IxneNor.CBus.PropertyEditor.Model.CBus;
    using IxneNor.CBus.Services;

    /// <summary>
    /// Represents a single channel of a device with an assigned group.
    /// </summary>
    public class BaseNCCChannel : BasePropertyEditorObject
    {
        /// <summary>
        /// The network service
        /// </summary>
        protected INetworkService networkService;

        /// <summary>
        /// The dialog service
        /// </summary>
        protected IDialogService dialogService;

        /// <summary>
        /// The scheduler service
        /// </summary>
        protected ISchedulerService schedulerService;

        /// <summary>
        /// The group
        /// </summary>
        private CbusObservableApplicationGroup group;

        /// <summary>
        /// The parent device
        /// </summary>
        protected BasePropertyEditorObject parentDevice;

        /// <summary>
        /// Gets or sets the number of the channel index property in device.
        /// </summary>
        /// <value>
        /// The channel number.
        /// </value>
        [Browsable(false)]
        public int ChannelNumber { get; protected set; }

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        /// <value>
        /// The group.
        /// </value>
        [Browsable(true)]
        [Display(Name = nameof(Language.PropertyEditor.Group), Description = nameof(Language.PropertyEditor.Group), ResourceType = typeof(Language.PropertyEditor), Order = 1)]
        [Editor(typeof(ObservableApplicationGroupCustomPropertyEditor), typeof(ActiproSoftware.Windows.Controls.Grids.PropertyEditors.PropertyEditor))]
        public CbusObservableApplicationGroup Group
        {
            get => this.group;
            set => this.SetPropertyIfChanged(ref this.group, value);
        }

        /// <summary>
        /// Gets or sets the paste handler.
        /// </summary>
        /// <value>
        /// The paste handler.
        /// </value>
        [Browsable(false)]
        public PEPasteHandler PasteHandler { get; private set; }

        /// <summary>
        /// The channel's group picker offers the unit's applications. Services passed as null are
        /// resolved from the Splat locator.
        /// </summary>
        public BaseNCCChannel(
            IPropertyEditorObject parentPEObject,
            int channelNumber,
            int networkAddress,
            IObservable<DynamicData.IChangeSet<CbusObservableApplication>> applications,
            INetworkService nsvc,
            ISchedulerService schsvc,
            IDialogService dgsvc = null)
        {
            this.parentDevice = parentPEObject as BasePropertyEditorObject;
            this.networkService = nsvc ?? Splat.Locator.Current.GetService(typeof(INetworkService)) as INetworkService;
            this.dialogService = dgsvc ?? Splat.Locator.Current.GetService(typeof(IDialogService)) as IDialogService;
            this.schedulerService = schsvc ?? Splat.Locator.Current.GetService(typeof(ISchedulerService)) as ISchedulerService;
            this.ChannelNumber = channelNumber;
            this.NetworkAddress = networkAddress;
            this.PasteHandler = new PEPasteHandler(this.networkService, this.dialogService, this.schedulerService);

            var networkObservable = this.WhenAnyValue(x => x.NetworkAddress)
                                        .Select(this.networkService.LookupNetwork)
                                        .WhereNotNull();
            this.group = new CbusObservableApplicationGroup(networkObservable, applications, this.schedulerService, this.networkService, this.dialogService);
            this.group.BindIsModifiedTo(this);

            // Buffer(2, 1) pairs each application index with the previous one.
            this.group.WhenAnyValue(x => x.ApplicationIndex)
                .Buffer(2, 1)
                .Where(x => x.Count == 2)
                .Subscribe(this.OnApplicationIndexesChanged, this.OnApplicationIndexesError);
        }

        /// <summary>
        /// Called when [applicationvalue changed in applications category].
        /// </summary>
        internal void OnApplicationvalueChangedInApplicationsCategory()
        {
            // This is raised on the channel itself, not on Group, using the group's
            // SelectedGroupAddress property name.
            this.RaisePropertyChanged(nameof(CbusObservableApplicationGroup.SelectedGroupAddress));
        }

        /// <summary>
        /// Called when [application index changed].
        /// </summary>
        /// <param name="previousAppIndex">Index of the previous application.</param>
        /// <param name="currentAppIndex">Index of the current application.</param>
        private async void OnApplicationIndexChanged(int previousAppIndex, int currentAppIndex)
        {
            try
            {
                // This method is async void, so the caller continues immediately and cannot await it
                // or catch its exceptions; they are caught and logged below. A previous index with no
                // matching item only yields a null address. A current index with no matching item
                // makes First throw InvalidOperationException.
                var previousAppAddress = this.Group.SelectedAppIndexItemSource.FirstOrDefault(x => x.Index.Equals(previousAppIndex))?.Address;
                var currentAppAddress = this.Group.SelectedAppIndexItemSource.First(x => x.Index.Equals(currentAppIndex)).Address;
                // Without a previous application there is no group to carry over, so the selection is
                // left untouched.
                if (!previousAppAddress.HasValue)
                {
                    return;
                }

                ////Nothing to carry over when the group is unconfigured
                if (this.Group.SelectedGroupAddress == 255)
                {
                    return;
                }

                // If the new application is not in the cache, the method logs and stops, leaving the
                // group address unchanged.
                var newApplication = this.networkService.LookupApplication(this.NetworkAddress, currentAppAddress);

                if (newApplication == null)
                {
                    Log.Warn($"C-Bus application  {currentAppAddress}  not found in cache");
                    return;
                }

                // This checks the cached groups of the new application for the address already
                // selected under the old one.
                var isGroupAvailableInCurrentSelectedApplication = newApplication.ObservableGroupsCache.Items.Any(group => group.Address.Equals(this.Group.SelectedGroupAddress));

                ////Case:1 If ObservableGroupsCache of respective application group not contains the group address that user selected then consider any one of below cases
                if (!isGroupAvailableInCurrentSelectedApplication)
                {
                    var usersChoice = await this.IsUserWillingToCreateGroup(newApplication.Name);

                    // Declining resets the selection to 255, the same unconfigured value checked
                    // above. No group is created.
                    if (!usersChoice)
                    {
                        this.Group.SelectedGroupAddress = 255;
                        return;
                    }

                    // A single-element array is used because the paste and GetGroupsAsync calls below
                    // take a collection of addresses.
                    int[] missingGroups = new[] { this.Group.SelectedGroupAddress };

                    // previousAppAddress was checked with HasValue above, so this conversion always
                    // receives a value.
                    var previousApplication = this.networkService.LookupApplication(this.NetworkAddress, Convert.ToInt32(previousAppAddress));

                    ////Case 2: Previous Application level doesnt available in  cloud and respective application group doesnt have group address that user selected. 
                    if (previousApplication == null)
                    {
                        string GetFormattedMissingGroupName(int groupAddress)
                        {
                            string groupName = CBusConstants.GetFormattedGroupName(currentAppAddress, this.Group.SelectedGroupAddress);
                            // Only one "(1)" suffix is tried, and the suffixed name is not checked
                            // again.
                            if (this.networkService.GroupNameExists(this.NetworkAddress, currentAppAddress, groupName))
                            {
                                groupName += "(1)";
                            }

                            return groupName;
                        }

                        var groupName = GetFormattedMissingGroupName(this.Group.SelectedGroupAddress);
                        await this.networkService.CreateGroupAsync(this.NetworkAddress, currentAppAddress, this.Group.SelectedGroupAddress, groupName);
                    }
                    else
                    {
                        ////Case:3 Previous Application level available in  cloud  and has  ObservableGroupsCache of respective application group doesnt contains the group address that user selected. Its Works like normal application change
                        var pastedata = new CommissionPaste(CBusDataFactory.CreateGroupsDataObject(this.CurrentProjectName, this.NetworkAddress, previousApplication.Address, missingGroups.ToList()));
                        // ConfigureAwait(true) resumes on the captured synchronization context, so the
                        // later Group updates run there.
                        await this.PasteHandler.PasteGroupsForPEApplicationChange(this.NetworkAddress, newApplication.Address, 0..254, pastedata).ConfigureAwait(true);
                    }

                    // After creating or pasting, the new application is queried again to see which of
                    // the requested addresses now actually exist.
                    var groupsInCurrentSelectedApplication = await this.networkService.GetGroupsAsync(this.CurrentProjectName, this.NetworkAddress, newApplication.Address, missingGroups).ConfigureAwait(true);

                    // This keeps only the addresses that are still absent after the create or paste.
                    missingGroups = missingGroups.Where(x => !groupsInCurrentSelectedApplication.Select(g => g.Address).Contains(x)).ToArray();

                    if (!missingGroups.Contains(this.Group.SelectedGroupAddress))
                    {
                        ////Case:4 User may have selected Off or unconfgured group
                        this.Group.RaisePropertyChanged(nameof(this.Group.SelectedGroupAddress));
                    }

                    // This final check reads ObservableGroupsCache, not the query result above. If the
                    // cache does not yet hold the address, the selection falls back to 255.
                    if (!newApplication.ObservableGroupsCache.Items.Any(g => g.Address.Equals(this.Group.SelectedGroupAddress)))
                    {
                        this.Group.SelectedGroupAddress = 255;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error<Exception>(ex);
            }
        }

        /// <summary>
        /// Determines whether [is user willing to create group] [the specified new application name].
        /// </summary>
        /// <param name="newApplicationName">New name of the application.</param>
        /// <returns>
        ///   <c>true</c> if [is user willing to create group] [the specified new application name]; otherwise, <c>false</c>.
        /// </returns>
        private async Task<bool> IsUserWillingToCreateGroup(string newApplicationName)
        {
            // Yes is the default button, but only an explicit Yes result counts. No, or any other
            // dialog result, returns false.
            var dialogResult = await this.dialogService.ShowCustomDialogAsync(
                    Language.Common.Confirmation,
                    Language.PropertyEditor.AddMissingGroupsCaption,
                    string.Format(Language.PropertyEditor.AddMissingGroupsDescription, newApplicationName),
                    new DialogButton[]
                    {
                    DialogButton.Yes,
                    DialogButton.No,
                    },
                    DialogButton.Yes,
                    DialogType.Confirmation,
                    null).ConfigureAwait(true);

            return dialogResult.Reason == DialogReason.Yes;
        }

        /// <summary>
        /// Gets if the Editor is default. This will set the Expander is expanded.
        /// </summary>
        protected override bool GetDefaultIsExpaned()
        {
            // The section starts expanded in the property grid.
            return true;
        }

        /// <summary>
        /// Sets the is modified.
        /// </summary>
        protected override void SetIsModified()
        {
            // As in the dimmer section, the modified flag is raised on the parent device rather
            // than on this channel.
            this.parentDevice.RaisePropertyChanged(nameof(this.IsModified));
        }

        /// <summary>
        /// Handles a change of the previous and current application indexes.
        /// </summary>
        /// <param name="indexes">The previous and the current application index.</param>
        private void OnApplicationIndexesChanged(IList<int> indexes) => this.OnApplicationIndexChanged(indexes[0], indexes[1]);

        /// <summary>
        /// Logs an error raised while following application index changes.
        /// </summary>
        /// <param name="ex">The exception.</param>
        private void OnApplicationIndexesError(Exception ex) => Log.Error<Exception>(ex);
    }
}
