using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using DynamicData;
using IxneNor.CBus.Models;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Classes
{
    /// <summary>
    /// Builds observables that follow the live network, application and group objects. The debounce
    /// tables are static and shared by every editor, and their entries are never removed.
    /// </summary>
    public static class CbusObservableHelper
    {
        private static readonly ConcurrentDictionary<int, DateTime> DebounceApplications = new();
        private static readonly ConcurrentDictionary<(int Network, int Application), DateTime> DebounceGroups = new();
        private static readonly ConcurrentDictionary<(int Network, int Application, int Group), DateTime> DebounceLevels = new();
        private static readonly TimeSpan DebounceDelayMs = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// True on the first call for a key, or when more than 500 ms have passed since the
        /// previous call. For example, calls at 0, 300, 700 and 1300 ms give true, false, false,
        /// true, because each call measures from the one just before it.
        /// </summary>
        private static bool CanLoadApplications(int networkAddress)
        {
            var canLoad = true; // default
            var utcNow = DateTime.UtcNow;

            if (DebounceApplications.TryGetValue(networkAddress, out DateTime lastCallTime))
            {
                var diff = utcNow - lastCallTime;
                canLoad = diff > DebounceDelayMs;
            }

            // Stored even when refused, so calls arriving less than 500 ms apart keep being
            // refused.
            DebounceApplications[networkAddress] = utcNow;
            return canLoad;
        }

        public static bool CanLoadGroups(int networkAddress, int applicationAddress)
        {
            var canLoad = true; // default
            var utcNow = DateTime.UtcNow;

            var key = (networkAddress, applicationAddress);
            if (DebounceGroups.TryGetValue(key, out DateTime lastCallTime))
            {
                var diff = utcNow - lastCallTime;
                canLoad = diff > DebounceDelayMs;
            }

            DebounceGroups[key] = utcNow;
            return canLoad;
        }

        public static bool CanLoadLevels(this int networkAddress, int applicationAddress, int groupAddress)
        {
            var canLoad = true; // default
            var utcNow = DateTime.UtcNow;

            var key = (networkAddress, applicationAddress, groupAddress);
            if (DebounceLevels.TryGetValue(key, out var lastCallTime))
            {
                var diff = utcNow - lastCallTime;
                canLoad = diff > DebounceDelayMs;
            }

            DebounceLevels[key] = utcNow;
            return canLoad;
        }

        /// <summary>
        /// Create an observable that represents the network for an IO.
        /// Watch the <paramref name="networkService"/> for network changes and existing network changes.
        /// </summary>
        /// <remarks>
        /// This will filter out duplicate IO's.
        /// This will switch the IO subscription to latest network whenever the network object changes for an existing network address.
        /// </remarks>
        /// <param name="networkAddressObservable">An observable that emits any time the network address changes.</param>
        /// <returns>An observable that represents an existing network, or null if no matching network was found.</returns>
        public static IObservable<Network?> TryLatestNetworkObservable(this IObservable<int> networkAddressObservable, INetworkService networkService)
        {
            // We do the select > switch to ensure that this Property Editor always uses the latest version of the Network! (even if it was updated in the meantime)
            // This way we are guaranteed that CurrentNetwork always refers to the latest network object (with respect to changes)
            return networkAddressObservable
                .DistinctUntilChanged()
                .Select(networkAddress =>
                {
                    // First try to find an existing network
                    if (networkService.ObservableNetworksCache.Lookup(networkAddress).HasValue)
                    {
                        // WatchValue follows this key in the cache, so a replaced Network object
                        // with the same address is emitted without the address changing.
                        return networkService.ObservableNetworksCache.WatchValue(networkAddress);
                    }
                    else
                    {
                        // An address not cached at this moment yields a single null. It is not
                        // checked again until a different address arrives.
                        return Observable.Return((Network?)null);
                    }
                })
                // Ensure we always work with the latest network object
                .Switch();
        }

        /// <summary>
        /// Create an observable that represents the application for an IO.
        /// Watch the <paramref name="networkService"/> for network changes and existing network changes.
        /// </summary>
        /// <remarks>
        /// This will request the loading of the application if nothing is in the cache.
        /// This will filter out duplicate IO's.
        /// This will switch the IO subscription to latest application whenever the application object changes for an existing network address.
        /// </remarks>
        /// <remarks>This will and should trigger a network reload if no applications are found!</remarks>
        /// <returns>An observable that represents an existing application, or null if nothing could be found (and it could not be loaded).</returns>
        public static IObservable<Application?> TryLatestApplicationObservable(this IObservable<Network?> networkObservable, IObservable<int> applicationAddressObservable, INetworkService networkService)
        {
            // We do the select > switch to ensure that this Property Editor always uses the latest version of the Application! (even if it was updated in the meantime)
            // This way we are guaranteed that CurrentApplication always refers to the latest application object (with respect to changes)
            return networkObservable
                .CombineLatest(applicationAddressObservable)
                .DistinctUntilChanged(k =>
                {
                    // Keyed on the network object, so a new Network instance with an unchanged
                    // address is looked up again and its own applications cache is watched.
                    var (network, applicationAddress) = k;
                    return (network, applicationAddress);
                })
                .Select(async x =>
                {
                    // A lookup still loading when a newer input arrives is dropped by the first
                    // Switch, so a late load cannot replace the newer application.
                    var (network, applicationAddress) = x;

                    // If empty, return null
                    if (network == null)
                    {
                        // Without a network there is nothing to look up or load, so emit one null.
                        return Observable.Return((Application?)null);
                    }

                    // Check to see if the requested Application object already exists
                    var application = network.ObservableApplicationsCache.Lookup(applicationAddress);

                    // If it does, already watch the value, this already returns the non-null value, even if it changes later!
                    // If the Application object doesn't exist, make sure to load it and watch via that!
                    if (!application.HasValue)
                    {
                        //// Trigger a network load to ensure we refresh the application (and subscribe to it)
                        if (CanLoadApplications(network.Address))
                        { 
                            // Awaited before watching so the load runs first. When debounced, the
                            // watch starts at once and emits once the key is added to the cache.
                            await networkService.LoadApplicationsForNetworkAsync(network);
                        }
                    }
                    
                    // Watch the value
                    return network.ObservableApplicationsCache.WatchValue(applicationAddress);
                })
                // Ensure we always work with the latest application object
                .Switch().Switch();
        }

        /// <summary>
        /// Create an observable that represents the group for an IO.
        /// Watch the <paramref name="networkService"/> for network changes and existing network and application changes.
        /// </summary>
        /// <remarks>
        /// This will request the loading of the group if nothing is in the cache.
        /// This will filter out duplicate IO's.
        /// This will switch the IO subscription to latest group whenever the group object changes for an existing network and application address.
        /// </remarks>
        /// <remarks>This will and should trigger an application reload if no groups are found!</remarks>
        /// <returns>An observable that represents an existing group, or null if nothing could be found (and it could not be loaded).</returns>
        public static IObservable<Group?> TryLatestGroupObservable(this IObservable<Network?> networkObservable, IObservable<Application?> applicationObservable, IObservable<int> groupAddressObservable, INetworkService networkService)
        {
            return networkObservable
                // We do the select > switch to ensure that this Property Editor always uses the latest version of the Group! (even if it was updated in the meantime)
                // This way we are guaranteed that the group always refers to the latest group object (with respect to changes)
                .CombineLatest(applicationObservable, groupAddressObservable)
                .DistinctUntilChanged(k =>
                {
                    // Keyed on the network and application objects, as for applications, so a
                    // replaced Application instance has its own groups cache watched.
                    var (network, application, groupAddress) = k;
                    return (network, application, groupAddress);
                })
                .Select(async x =>
                {
                    var (network, application, groupAddress) = x;

                    // If empty, return null
                    if (network == null || application == null)
                    {
                        // A group needs both a network and an application; otherwise emit one
                        // null.
                        return Observable.Return((Group?)null);
                    }

                    // Check to see if the requested Group object already exists
                    var group = application.ObservableGroupsCache.Lookup(groupAddress);

                    // If it does, already watch the value, this already returns the non-null value, even if it changes later!
                    // If the Group object doesn't exist, make sure to load it and watch via that!
                    if (!group.HasValue)
                    {
                        //// Trigger a group load to ensure we refresh the group (and subscribe to it)
                        if (CanLoadGroups(network.Address, application.Address))
                        {
                            // Debounced per network and application address pair. Another group
                            // lookup under the same pair within 500 ms watches without loading.
                            await networkService.LoadGroupsForApplicationAsync(network.Address, application.Address);
                        }
                    }
                    
                    // Watch the value
                    return application.ObservableGroupsCache.WatchValue(groupAddress);
                })
                // Ensure we always work with the latest group object
                .Switch().Switch();
        }
    }
}
