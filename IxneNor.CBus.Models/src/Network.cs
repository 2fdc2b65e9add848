/*
 * Describes a configured network and keeps two keyed DynamicData caches for it: applications keyed
 * by Address, and NAC summaries keyed by GatewayUnitOid. Callers read them through the observable
 * views built in the constructor and change them through the update, add and refresh methods, each
 * of which edits a cache as one batch. The nested comparer decides when two Network objects count
 * as the same configuration for diff-based updates.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using DynamicData;
using ReactiveUI;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models.Dali;

namespace IxneNor.CBus.Models
{
    public class Network : BaseModel
    {
        #region FIELDS
        /// <summary>
        /// Keyed by Address, so adding an application whose address is already present replaces the
        /// existing entry rather than adding a second one.
        /// </summary>
        private readonly SourceCache<Application, int> applicationsourcecache = new SourceCache<Application, int>(
            a => a.Address);
        private readonly SourceCache<DaliNacSummaryResponse, string> nacSummaries = new SourceCache<DaliNacSummaryResponse, string>(
            x => x.GatewayUnitOid);
        private string objectidentifier;
        private int address;
        private string tagname;
        private string interfacetype;
        private string interfaceaddress;
        private NetworkInterfaceState state;
        private string interfaceopenerror;
        private string networkPath;
        #endregion

        public Network()
        {
            // Both views are read-only projections of the private caches and reflect every later
            // edit.
            this.ObservableApplicationsCache = this.applicationsourcecache.AsObservableCache();
            this.ObservableNacSummariesCache = this.nacSummaries.AsObservableCache();
            this.Applications = new SourceCacheCollection<Application, int>(this.applicationsourcecache);
        }

        #region PUBLIC PROPERTIES

        public string ObjectIdentifier
        {
            get
            {
                return this.objectidentifier;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.objectidentifier, value);
            }
        }

        public int Address
        {
            get
            {
                return this.address;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.address, value);
            }
        }
        
        public string TagName
        {
            get
            {
                return this.tagname;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.tagname, value);
            }
        }

        public string InterfaceType
        {
            get
            {
                return this.interfacetype;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.interfacetype, value);
            }
        }

        public string InterfaceAddress
        {
            get
            {
                return this.interfaceaddress;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.interfaceaddress, value);
            }
        }

        public string NetworkPath
        {
            get => networkPath;
            set => this.RaiseAndSetIfChanged(ref this.networkPath, value);
        }

        public NetworkInterfaceState InterfaceState
        {
            get
            {
                return this.state;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.state, value);
            }
        }

        public string InterfaceOpenError
        {
            get
            {
                return this.interfaceopenerror;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref this.interfaceopenerror, value);
            }
        }

        public IObservableCache<Application, int> ObservableApplicationsCache { get; }

        /// <summary>
        /// The same applications as a plain collection; adding or clearing edits the cache.
        /// </summary>
        public ICollection<Application> Applications { get; }
        public IObservableCache<DaliNacSummaryResponse, string> ObservableNacSummariesCache { get; }
        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Replaces the whole content by running Clear and AddOrUpdate in one Edit, so subscribers
        /// get a single change set rather than an empty state followed by the new items. If the
        /// input holds two applications with the same Address, the later one is kept.
        /// </summary>
        public void UpdateApplications(IEnumerable<Application> applications)
        {
            this.applicationsourcecache.Edit(
                x =>
                {
                    x.Clear();
                    x.AddOrUpdate(applications);
                });
        }
        /// <summary>
        /// Same replace-all pattern for summaries, keyed by gateway OID.
        /// </summary>
        public void UpdateNacSummaries(IEnumerable<DaliNacSummaryResponse> summaries)
        {
            this.nacSummaries.Edit(
                x =>
                {
                    x.Clear();
                    x.AddOrUpdate(summaries);
                });
        }
        #endregion

        #region INTERNAL METHODS

        public void AddApplication(Application application)
        {
            this.applicationsourcecache.AddOrUpdate(application);
        }

        /// <summary>
        /// EditDiff compares the incoming set with the cache by key. Keys missing from the input
        /// are removed, new keys are added, and existing keys are updated only when the comparer
        /// reports a difference, which avoids a full clear and reload.
        /// </summary>
        public void UpdateApplications(IEnumerable<Application> applications, IEqualityComparer<Application> diffcomparer)
        {
            this.applicationsourcecache.EditDiff(applications, diffcomparer);
        }

        /// <summary>
        /// Emits refresh notifications for every item in both caches without changing them, so
        /// downstream filters and sorts re-evaluate items whose properties changed in place.
        /// </summary>
        public void Refresh()
        {
            this.applicationsourcecache.Refresh();
            this.nacSummaries.Refresh();
        }
        #endregion

        /// <summary>
        /// Compares the six identifying fields only; InterfaceState, InterfaceOpenError and the two
        /// caches are ignored, so a change in interface state alone does not make two networks
        /// differ.
        /// </summary>
        public class EditDiffComparer : IEqualityComparer<Network>
        {
            public bool Equals(Network x, Network y) => (x, y) switch
            {
                (null, null) => true,
                (null, _) => false,
                (_, null) => false,
                _ => x.objectidentifier == y.objectidentifier &&
                     x.address == y.address &&
                     x.tagname == y.tagname &&
                     x.interfacetype == y.interfacetype &&
                     x.interfaceaddress == y.interfaceaddress &&
                     x.networkPath == y.networkPath
            };

            /// <summary>
            /// Hashes exactly the fields Equals compares, so equal networks always get equal
            /// hashes.
            /// </summary>
            public int GetHashCode([DisallowNull] Network obj) => System.HashCode.Combine(
                obj.objectidentifier,
                obj.address,
                obj.tagname,
                obj.interfacetype,
                obj.interfaceaddress,
                obj.networkPath);

        }
    }
}
