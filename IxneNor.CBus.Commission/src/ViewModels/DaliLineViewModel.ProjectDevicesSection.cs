/*
 * Wires up a DALI line view's project-devices list. It binds a filtered, sorted copy of the
 * project list into ProjectDevices and recounts checked rows whenever rows or their check state
 * change. It keeps a title in step with the device count and refreshes the property editor when
 * the checked selection changes. ConfigureProjectDevicesSection creates these subscriptions and
 * passes each to the supplied dispose callback. ViewModelDeactivated detaches service events and
 * empties the shared collections.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.InteropServices;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.Commission.ViewModels
{
    public partial class DaliLineViewModel : BaseViewModel
    {
        /// <summary>
        /// Clears the selection before asking the property editor to drop its objects for this
        /// network, project and device, then empties both collections; the null-forgiving operators
        /// assume both collections were created earlier.
        /// </summary>
        private void ViewModelDeactivated()
        {
            Log.Trace("Entered (ViewModelDeactivated)");
            deviceservice.ProjectDevicesChanged -= Deviceservice_ProjectDevicesChanged;
            deviceservice.ProjectDaliDevicesChanged -= Deviceservice_DaliProjectDevicesChanged;
            propertyeditorservice.DeploymentQueueJobComplete -= PropertyeditorservicePropertyEditorSaved;
            SelectedProjectChannelSingleItem = null;
            propertyeditorservice.ClearObjectsAsync(new PropertyEditorSaveArgs(networkaddress, projectservice.CurrentProject?.Name, deviceaddress));
            projectdevicesobservablecollection!.Clear();
            networkdevicesobservablecollection!.Clear();
            Log.Trace("Exited (ViewModelDeactivated)");
        }

        private void OnDeviceChanged(IPropertyEditorObject obj)
        {
            switch (obj)
            {
                // Only a DaliDevice matching this view's network address, device address and line
                // number is handled; any other object falls through the switch with no effect.
                case DaliDevice daliDevice when
                    daliDevice.NetworkAddress.Equals(networkaddress) &&
                    daliDevice.DeviceAddress.Equals(deviceaddress) &&
                    daliDevice.LineNumber.Equals(linenumber):
                    Log.Trace("Entered (OnDeviceChanged)");

                    Observable.Start(async () =>
                       {
                       }, schedulerservice.Dispatcher);
                    Log.Trace("Exited OnDeviceChanged");
                    break;
            }
        }

        /// <summary>
        /// Updates the existing row o in place from the freshly built row n, so the instance
        /// already held in collections stays the same object.
        /// </summary>
        private static void MapViewModelProperties(DaliDeviceRowModel o, DaliDeviceRowModel n)
        {
            o.Name = n.Name;
            o.Description = n.Description;
            o.Application = n.Application;
            o.CBusGroup = n.CBusGroup;
            o.DeviceUsed = n.DeviceUsed;
            o.ExistsOnNetwork = n.ExistsOnNetwork;
            o.DaliGroup1 = n.DaliGroup1;
            o.DaliGroup2 = n.DaliGroup2;
            o.DaliGroup3 = n.DaliGroup3;
            o.DaliGroup4 = n.DaliGroup4;
            o.DaliGroup5 = n.DaliGroup5;
            o.DaliGroup6 = n.DaliGroup6;
            o.DaliGroup7 = n.DaliGroup7;
            o.DaliGroup8 = n.DaliGroup8;
            o.DaliGroup9 = n.DaliGroup9;
            o.DaliGroup10 = n.DaliGroup10;
            o.DaliGroup11 = n.DaliGroup11;
            o.DaliGroup12 = n.DaliGroup12;
            o.DaliGroup13 = n.DaliGroup13;
            o.DaliGroup14 = n.DaliGroup14;
            o.DaliGroup15 = n.DaliGroup15;
            o.DaliGroup16 = n.DaliGroup16;
            // Children are paired by index and recursed only when both rows have the same child
            // count; with differing counts no child is updated at all.
            if (o.Children.Count == n.Children.Count)
            {
                for (int i = 0; i < o.Children.Count; i++)
                {
                    DaliDeviceRowModel oC = o.Children[i];
                    DaliDeviceRowModel nC = n.Children[i];
                    MapViewModelProperties(oC, nC);
                }
            }
        }


        /// <summary>
        /// Every long-lived subscription and helper created here is handed to dispose, which the
        /// caller uses to tie its lifetime to the view.
        /// </summary>
        private void ConfigureProjectDevicesSection(Action<IDisposable> dispose)
        {
            Log.Trace("Entered (ConfigureProjectDevicesSection)");

            this.ProjectDevicesSortParameters = new SortParameterData<DaliDeviceRowModel>();
            this.ConfigureProjectDevicesSortParameters();

            // Picking another sort item emits its comparer, which makes the Sort stage below
            // re-sort the bound list.
            var sortcomparerobservable = this
                .ProjectDevicesSortParameters
                .WhenAnyValue(x => x.SelectedItem)
                .Select(o => o.Comparer);

            // The 250 ms throttle waits for a pause in typing, so a quickly typed term builds one
            // filter instead of one per keystroke.
            var searchfilterobservable = this
                .WhenValueChanged(x => x.ProjectDevicesSearchTerm)
                .Throttle(TimeSpan.FromMilliseconds(250),
                    schedulerservice.ThreadPool)
                .Select(BuildProjectDevicesFilter);

            // The filter emits diffs rather than resets. Sorting and binding run after ObserveOn,
            // so they happen on the dispatcher. Sort falls back to a reset above 50 changes and
            // Bind above 25.
            dispose(
                projectslist!
                    .AsObservableList()
                    .Connect()
                    .Filter(searchfilterobservable,
                        ListFilterPolicy.CalculateDiff)
                    .ObserveOn(schedulerservice.Dispatcher)
                    .Sort(sortcomparerobservable,
                        resetThreshold: 50)
                    .Bind(ProjectDevices,
                        25)
                    .ObserveOn(schedulerservice.Dispatcher)
                    .Subscribe()
            );

            // Shared source for the subscriptions below; each Subscribe attaches its own observer
            // to the collection.
            var changeset = projectdevicesobservablecollection!
                .ToObservableChangeSet();

            dispose(
                changeset
                    .Subscribe(_ => OnCheckedProjectDevicesCountChanged())
            );

            // Skip(1) drops only the first value of the whole merged stream, i.e. the initial
            // IsChecked of the first row attached; initial values of later rows still trigger a
            // recount.
            dispose(
                changeset
                    .MergeMany(row => row
                        .WhenAnyValue(r =>
                            r.IsChecked))
                    .Skip(1)
                    .Subscribe(_ => OnCheckedProjectDevicesCountChanged())
            );
            dispose(
                changeset
                    .MergeMany(row => row
                        .WhenAnyValue(r =>
                            r.ChildrenCheckedCount))
                    .Skip(1)
                    .Subscribe(_ => OnCheckedProjectDevicesCountChanged())
            );

            // Formats the localized title with the current count, so a count of 3 is placed into
            // the format string's placeholder; updates are raised on the dispatcher.
            projecttitlepropertyhelper =
                this
                    .WhenAnyValue(x => x.ProjectDevicesCount)
                    .Select(g =>
                        string.Format(
                            Language.Networks.DeviceWorkspace_DevicesInProjectTitle,
                            g)
                    )
                    .ToProperty(
                        this, x => x.ProjectDevicesTitle,
                        scheduler: schedulerservice.Dispatcher);

            dispose(projecttitlepropertyhelper);


            // Tracks check state over the same collection the changeset observes.
            CheckableProjectDevices = new CheckableItemGroup<DaliDeviceRowModel>(this.projectdevicesobservablecollection);
            dispose(CheckableProjectDevices);

            // A 50 ms throttle collapses a burst of selection changes, such as checking many rows
            // at once, into one property editor refresh on the dispatcher.
            dispose(
                CheckableProjectDevices.SelectedItemsChanged.Throttle(TimeSpan.FromMilliseconds(50)).ObserveOn(schedulerservice.Dispatcher).Subscribe(async _ => await UpdatePropertyEditorWithProjectDevice()));

            // Changes to a row's checked-children count also refresh the property editor, with the
            // same Skip(1) and 50 ms throttle as above.
            dispose(
                changeset.MergeMany(row => row
                    .WhenAnyValue(r =>
                        r.ChildrenCheckedCount))
                    .Skip(1).Throttle(TimeSpan.FromMilliseconds(50)).ObserveOn(schedulerservice.Dispatcher).Subscribe(async (_) => await UpdatePropertyEditorWithProjectDevice())
            );

            Log.Trace("Exited (ConfigureProjectDevicesSection)");
        }
    }
}
