/*
 * Holds a device's editable state as four attribute maps (database maps keyed by AttribueDetail,
 * PP, custom, and DALI maps keyed by int) and reports what has changed. InitialiseFromAttributes
 * stores the maps as a baseline. SerialiseAllAttributes copies that baseline and overlays current
 * property values, and SerialiseModifiedAttributes diffs the copy against the baseline, so
 * IsModified is recomputed from this diff on every read. Property setters go through
 * SetPropertyIfChanged, which writes silently while IsInitialising is set and otherwise raises
 * change notifications. A static key table is shared by every instance, and child tabs held in a
 * SourceCache feed their IsModified changes back to the parent.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
using DynamicData;
using DynamicData.Binding;
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;
using NLog;
using ReactiveUI;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.PropertyEditor
{
	public class BasePropertyEditorObject : ReactiveObject, IPropertyEditorObject
	{
		private int network;
		private int? deviceaddress;
		/// <summary>
		/// Baseline maps. InitialiseFromAttributes assigns the caller's dictionaries by reference,
		/// so they are the comparison point for every diff until the next initialisation.
		/// </summary>
		protected IDictionary<AttribueDetail, IDictionary<string, string>> initialdbattributes;
		protected IDictionary<string, string> initialcustomattributes;
		protected IDictionary<string, string> initialppattributes;
		protected IDictionary<int, IDictionary<string, string>> initialdaliattributes;
		/// <summary>
		/// Static, so it is shared by every instance and derived type. It maps an attribute name to
		/// the key GetAttributeValue last found holding a real value, and SetAttributeValue writes
		/// back through that key.
		/// </summary>
		private static readonly Hashtable attributekeyForInitialization = new Hashtable();
		private Logger logger = null;
		private string oid = string.Empty;
		private string displayname;
		private string description;
        private string currentProjectName = string.Empty;
        private bool defaultIsExpanded;
        private string _imageSource = null;

        private bool hasTabs = false;
        /// <summary>
        /// Keyed by TabHeader.TabIndex, so tabs with the same index occupy a single cache entry.
        /// </summary>
        protected SourceCache<IPropertyEditorTab, int> tabs = new SourceCache <IPropertyEditorTab, int>(x => x.TabHeader.TabIndex);

        private IObservableCollection<IPropertyEditorTabHeader> tabheaders = new ObservableCollectionExtended<IPropertyEditorTabHeader>();

        public BasePropertyEditorObject()
		{
			Tabs = tabs.AsObservableCache();

			// The cast requires every tab to be a BasePropertyEditorObject. Any other
			// IPropertyEditorTab fails inside the pipeline.
			var observable = Tabs.Connect().Transform(x => (BasePropertyEditorObject)x);
			// AutoRefresh re-emits the whole tab collection when any tab raises IsModified,
			// throttled to 150 ms and marshalled to the UI thread. Emissions are dropped while
			// IsTabsInitialising is set. SetIsModified ignores the assigned value, so this
			// assignment only raises a notification that makes bindings re-read GetIsModified.
			observable.AutoRefresh(x => x.IsModified, propertyChangeThrottle: TimeSpan.FromMilliseconds(150)).ToCollection().ObserveOn(ReactiveUI.RxApp.MainThreadScheduler).Where(x => !IsTabsInitialising).Subscribe((IReadOnlyCollection<BasePropertyEditorObject> modified) => IsModified = modified.Any(x => x.IsModified));
		}

		/// <summary>
		/// gets the logger for this class, allowing lazily created derived classes to taking advantage of this.
		/// </summary>
		[Browsable(false)]
		public Logger Log
		{
			get
			{
				// The logger is created on first access, so the override of GetClassLogger in a
				// derived class decides its name.
				if (logger == null)
				{
					logger = GetClassLogger();
				}
				return logger;
			}
		}

		[Browsable(false)]
		public bool HasTabs
		{
			get { return hasTabs; }
			set { this.RaiseAndSetIfChanged(ref hasTabs, value); }
		}

        [Browsable(false)]
		public IObservableCollection<IPropertyEditorTabHeader> TabHeaders
		{
			get
			{
				return tabheaders;
			}
			set
			{
				this.RaiseAndSetIfChanged(ref tabheaders, value);
			}
		}

		[Browsable(false)]
		public DynamicData.IObservableCache<IPropertyEditorTab,int> Tabs
		{
			get;
		}

		[Browsable(false)]
		public bool IsTabsInitialising
		{
			get;
			set;
		}

        [Browsable(false)]
		public string DisplayName
        {
            get { return displayname; }
            set { this.RaiseAndSetIfChanged(ref displayname, value); }
        }

        [Browsable(false)] [Display(ShortName = "ImageSource", Description = "ImageSourceDescription", GroupName = "CategoryGeneral", ResourceType = typeof(Language.PropertyEditor))]
        public string ImageSource
        {
            get { return _imageSource; }
            set
            {
	            // The value is always joined to the graphics directory before it is stored. A
	            // rooted path replaces the directory, and a null value makes Path.Combine throw.
	            string imagePath = GetValidImagePath(value);
	            this.RaiseAndSetIfChanged(ref _imageSource, imagePath);
            }
        }

        [Browsable(false)]
		public string Description
        {
            get { return description; }
            set { this.RaiseAndSetIfChanged(ref description, value); }
        }

		[Browsable(false)]
		public IDictionary<AttribueDetail, IDictionary<string, string>> InitialDbAttributes
		{
			get { return initialdbattributes; }
		}

		[Browsable(false)]
		public IDictionary<string, string> InitialPpAttributes
		{
			get { return initialppattributes; }
		}

		[Browsable(false)]
		public IDictionary<string, string> InitialCustomAttributes
		{
			get { return initialcustomattributes; }
		}

		[Browsable(false)]
		public IDictionary<int, IDictionary<string, string>> InitialDaliAttributes
		{
			get { return initialdaliattributes; }
		}

		[Browsable(false)]
		public bool IsInitialising { get; set; }

		[Browsable(false)]
		public bool IsCancel { get; set; }

		[Browsable(false)]
		public bool IsModified
        {
			// Each read runs a full serialise-and-diff through SerialiseModifiedAttributes, which
			// derived overrides can make costly.
			get { return GetIsModified(); }
            set { SetIsModified(); }
        }

        [Browsable(false)]
        public bool DefaultIsExpanded
        {
            get { return GetDefaultIsExpaned(); }
        }

        #region base properties

        [Browsable(false)]
		[ReadOnly(true)]
		[Display(ShortName = "Network", GroupName = "CategoryUnitIdentification", Description ="NetworkAddressDescription")]
		public int NetworkAddress
		{
			get { return network; }
			// SetPropertyIfChanged picks up "NetworkAddress" through CallerMemberName, so
			// notifications carry this property's name.
			set { BasePropertyEditorObjectExtensions.SetPropertyIfChanged(this, ref network, value); }
		}

		[Browsable(false)]
		[ReadOnly(true)]
		[Display(ShortName = "UnitAddress", GroupName = "CategoryUnitIdentification", Description = "UnitAddressDescription")]
		public int? DeviceAddress
		{
			get { return deviceaddress; }
			set { BasePropertyEditorObjectExtensions.SetPropertyIfChanged(this, ref deviceaddress, value); }
		}
        
		[Browsable(false)]
		[ReadOnly(true)]
		public string CurrentProjectName
		{
		    get { return currentProjectName; }
		    set { BasePropertyEditorObjectExtensions.SetPropertyIfChanged(this, ref currentProjectName, value); }
        }


		[Browsable(false)]
		[Display(ShortName = "DeviceType", Description = "DeviceTypeDescription", GroupName = "CategoryGeneral", ResourceType = typeof(Language.PropertyEditor))]
		public PropertyEditorObjectType ObjectType
		{
			get { return GetObjectType(); }
		}
		#endregion

		#region Attribute properties

		[Browsable(false)]
		[ReadOnly(true)]
		[Display(ShortName = "ObjectId", GroupName = "CategoryGeneral", Description = "ObjectIdDescription")]
		public string OID
		{
			get { return oid; }
			set { BasePropertyEditorObjectExtensions.SetPropertyIfChanged(this, ref oid, value); }
		}

		#endregion

		// Virtual functions
		virtual public Logger GetClassLogger()
		{
			return LogManager.GetLogger(GetType().Name);
		}

		/// <summary>
		/// Returns the value under the first candidate key that is present, non-empty and not the
		/// literal "null" (case-insensitive), and records that key under attributeName. For
		/// example, with keys {"A","B"} and attributes {A:"null", B:"5"}, it returns "5" and
		/// records "B". If no key qualifies, it returns empty and leaves any earlier record
		/// unchanged.
		/// </summary>
		protected static string GetAttributeValue(IDictionary<string, string> attributes, string[] possiblekeys, string attributeName)
		{
			if (attributes == null)
            {
				return string.Empty;
            }

            foreach (var k in possiblekeys)
            {
                if (attributes.ContainsKey(k) && !string.IsNullOrEmpty(attributes[k]) && !attributes[k].Equals("null", StringComparison.OrdinalIgnoreCase))
                {
                    if (!attributekeyForInitialization.ContainsKey(attributeName))
                        attributekeyForInitialization.Add(attributeName, k);
                    else
                        attributekeyForInitialization[attributeName] = k;

                    return attributes[k];
                }
            }

            return string.Empty;
		}

		/// <summary>
		/// Does nothing when the dictionary or the key list is null, and never adds keys to the
		/// dictionary.
		/// </summary>
		protected static void SetAttributeValue(IDictionary<string, string> attributes, string[] possiblekeys, string value, string attributeName)
		{
			if (attributes == null)
				return;

			if (possiblekeys == null)
				return;

            // Once a key is recorded for the name and this dictionary holds it, only that key is
            // written. Otherwise the candidates are tried as below.
            if (attributekeyForInitialization.ContainsKey(attributeName) && attributes.ContainsKey((string)attributekeyForInitialization[attributeName]))
            {
                if (attributes.ContainsKey((string)attributekeyForInitialization[attributeName]))
                {
                    attributes[(string)attributekeyForInitialization[attributeName]] = value;
                }
            }
            else
            {
                // Without a usable recorded key, every candidate that currently holds a real value is
                // overwritten. Keys that are missing or empty are never created.
                foreach (var k in possiblekeys)
                {
                    // Uses the same test as GetAttributeValue, so only keys that read back as real
                    // values are overwritten.
                    if (attributes.ContainsKey(k) && !string.IsNullOrEmpty(attributes[k]) && !attributes[k].Equals("null", StringComparison.OrdinalIgnoreCase))
                    {
                        attributes[k] = value;
                    }
                }
            }
		}

        public virtual bool GetIsExpandedDefaultForCategory(string categoryname)
        {
            return false;
        }

        protected virtual bool GetDefaultIsExpaned()
        {
            return false;
        }

		/// <summary>
		/// Reports true as soon as any diff is non-empty. For the database and DALI diffs, at least
		/// one inner map must hold an entry. A category whose baseline is null yields a null diff
		/// and never counts as modified.
		/// </summary>
		protected bool GetIsModified()
		{
            SerialiseModifiedAttributes(out var dbstatechange, out var ppstatechange, out var customstatechange, out var dalistatechange);

            if (dbstatechange != null && dbstatechange.Any(x => x.Value != null && x.Value.Any()))
			{
				return true;
			}

			if (ppstatechange != null && ppstatechange.Any())
			{
				return true;
			}

			if (customstatechange != null && customstatechange.Any())
			{
				return true;
			}

			if (dalistatechange != null && dalistatechange.Any(x => x.Value != null && x.Value.Any()))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Raises the notification only. Readers then get the recomputed value from GetIsModified.
		/// </summary>
		protected virtual void SetIsModified()
		{
			this.RaisePropertyChanged(nameof(IsModified));
		}

		virtual public PropertyEditorObjectType GetObjectType()
		{
			return PropertyEditorObjectType.None;
		}

        virtual public IEnumerable<string> GetSortedCategoryList()
        {
            return new List<string>() { "Identification" };
        }

		virtual public string GetPPArrayValue(string propertyname)
		{
			return string.Empty;
		}
        
		virtual public bool GetPropertyEnabled(string propertyname)
		{
			return true;
		}

		virtual public bool GetPropertyHasStandardValues(string propertyname)
		{
			return false;
		}

		virtual public bool GetPropertyReadOnly(string propertyname)
		{
			// OID is read-only and hidden by default; overrides must handle "OID" to change that.
			return propertyname == "OID" ? true : false;
		}

		virtual public bool GetPropertyVisibility(string propertyname)
		{
			return propertyname == "OID" ? false : true;
		}

		virtual public IEnumerable<object> GetStandardValuesForProperty(string propertyname)
		{
			return null;
		}

		virtual public IEnumerable<CategoryEditor> GetCategoryEditors()
		{
			return null;
		}

		/// <summary>
		/// Stores the four maps as the new baseline and loads OID from the base database map, or
		/// empty when that map lacks the key. OID is left unchanged when the base map is missing or
		/// null. The finally block always clears both flags to false, even after an exception.
		/// </summary>
		virtual public void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
		{
			// While this is true, SetPropertyIfChanged writes backing fields without raising
			// notifications, so loading values does not register as edits.
			IsInitialising = isInitializing;
			IsCancel = isCancel;
			try
			{
                initialdbattributes = attributes;
                initialppattributes = ppattributes;
                initialcustomattributes = customattributes;
                initialdaliattributes = daliattributes;

                if (attributes != null)
				{
					const string oid = "OID";
					if (attributes.ContainsKey(AttribueDetail.BaseDbAttribute))
					{
						var baseDbAttributes = attributes[AttribueDetail.BaseDbAttribute];
						if (baseDbAttributes != null)
						{
                            OID = baseDbAttributes.ContainsKey(oid) ? baseDbAttributes[oid] : string.Empty;
                        }

					}
				}

                if (ppattributes != null)
				{
				}

                if (customattributes != null)
				{
				}

                if (daliattributes != null)
				{
				}
			}
			finally
			{
				IsInitialising = false;
				IsCancel = false;
			}
		}
		virtual protected string[] GetConnectedPropertiesNameList(string propertyName)
		{
			return null;
		}
		/// <summary>
		/// CallerMemberName supplies the setter's name, so a property setter can call this without
		/// arguments to refresh its dependent properties.
		/// </summary>
		internal void RaiseConnectedPropertyChangeFor([CallerMemberName] string propertyName = null)
		{
			var connectedProperties = GetConnectedPropertiesNameList(propertyName);

            // no connected properties
            if (connectedProperties == null)
                return;

            // If this object is not in the cancel mode then raise the property changed event.
            // During cancel this function is called but connected properties don't need to be updated as these will be updated as soon as cancel call has been finished.
            if (!IsCancel)
		    {
                foreach (var connectedProperty in connectedProperties)
                {
                    if (string.IsNullOrEmpty(connectedProperty))
                    {
                        continue;
                    }

                    this.RaisePropertyChanged(connectedProperty);
                }
            }
			
		}

		/// <summary>
		/// Reloads the stored baseline with isInitializing false, so setters raise notifications
		/// and the UI refreshes. IsCancel true suppresses connected-property notifications during
		/// the reload. The final assignment raises IsModified, which now compares current values
		/// against the same baseline.
		/// </summary>
		public void ResetToInitialAttributes()
		{
			InitialiseFromAttributes(InitialDbAttributes, InitialPpAttributes, InitialCustomAttributes, InitialDaliAttributes, false, true);
			IsModified = false;
		}

		virtual public void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
		{
			// The base database map is always present, so the OID can be written below even when
			// there is no baseline.
			dbattributes = new Dictionary<AttribueDetail, IDictionary<string, string>> { { AttribueDetail.BaseDbAttribute, new Dictionary<string, string>() } };

            if (InitialDbAttributes != null)
            {
                foreach (var k in InitialDbAttributes.Keys)
                {
                    // Each inner map is copied, so later edits to the result do not change the
                    // baseline.
                    dbattributes[k] = new Dictionary<string, string>(InitialDbAttributes[k]);
                }
            }

            // OID is the only current value this base class overlays; derived overrides add their
            // own properties.
            dbattributes[AttribueDetail.BaseDbAttribute]["OID"] = OID;

			ppattributes = InitialPpAttributes == null ? new Dictionary<string, string>() : new Dictionary<string, string>(InitialPpAttributes);
            customattributes = InitialCustomAttributes == null ? new Dictionary<string, string>() : new Dictionary<string, string>(InitialCustomAttributes);
            
            daliattributes = new Dictionary<int, IDictionary<string, string>>();
            if (InitialDaliAttributes != null)
            {
                foreach (var k in InitialDaliAttributes.Keys)
                {
                    daliattributes[k] = new Dictionary<string, string>(InitialDaliAttributes[k]);
                }
            }
        }

		/// <summary>
		/// Enumerable.Except compares whole key/value pairs, so the result holds keys whose value
		/// changed or that are new. Keys removed from the current state are not reported. Example:
		/// with baseline {A:"1", B:"2"} and current {A:"1", B:"3", C:"4"}, the result is {B:"3",
		/// C:"4"}. A category comes out null when its baseline is null.
		/// </summary>
		virtual public void SerialiseModifiedAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string> customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
		{
			dbattributes = null;
			ppattributes = null;
            daliattributes = null;
			customattributes = null;

            SerialiseAllAttributes(out var alldbattributes, out var allppattributes, out var allcustomattributes, out var alldaliattributes);

            if (alldbattributes != null && this.InitialDbAttributes != null)
            {
                dbattributes = new Dictionary<AttribueDetail, IDictionary<string, string>>();

                foreach (var e in alldbattributes.Keys)
                {
                    if (InitialDbAttributes.ContainsKey(e))
                    {
                        dbattributes[e] = alldbattributes[e].Except(InitialDbAttributes[e]).ToDictionary(x => x.Key, x => x.Value);
                    }
                    else
                    {
                        // A category absent from the baseline is reported whole. If the baseline
                        // lacks BaseDbAttribute, the OID entry added by SerialiseAllAttributes
                        // therefore always appears as a change.
                        dbattributes[e] = new Dictionary<string, string>(alldbattributes[e]);
                    }
                }
            }

            if (allppattributes != null && this.InitialPpAttributes != null)
            {
                ppattributes = allppattributes.Except(this.InitialPpAttributes).ToDictionary(x => x.Key, x => x.Value);
            }

            if (allcustomattributes != null && this.InitialCustomAttributes != null)
            {
                customattributes = allcustomattributes.Except(this.InitialCustomAttributes).ToDictionary(x => x.Key, x => x.Value);
            }

            if (alldaliattributes != null && this.InitialDaliAttributes != null)
            {
                daliattributes = new Dictionary<int, IDictionary<string, string>>();

                foreach (var e in alldaliattributes.Keys)
                {
                    if (InitialDaliAttributes.ContainsKey(e))
                    {
                        daliattributes[e] = alldaliattributes[e].Except(InitialDaliAttributes[e]).ToDictionary(x => x.Key, x => x.Value);
                    }
                    else
                    {
                        daliattributes[e] = new Dictionary<string, string>(alldaliattributes[e]);
                    }
                }
            }
        }

		/// <summary>
		/// Takes the current state as the new baseline, after which the diffs are empty and
		/// IsModified reads false. Passing isInitializing true keeps the reload silent, so no
		/// IsModified notification is raised here.
		/// </summary>
		public void UpdateInitialAttributes()
        {
            SerialiseAllAttributes(out var dbattributes, out var ppattributes, out var customattributes, out var daliattributes);
            InitialiseFromAttributes(dbattributes, ppattributes, customattributes, daliattributes, true, false);
        }

        /// <summary>
        /// Re-exposes ReactiveObject's observables as public members of this type, hidden from the
        /// property grid by Browsable(false).
        /// </summary>
        [Browsable(false)]
        public IObservable<ReactiveUI.IReactivePropertyChangedEventArgs<ReactiveUI.IReactiveObject>> Changed => ((ReactiveObject)this).Changed;

        [Browsable(false)]
        public IObservable<ReactiveUI.IReactivePropertyChangedEventArgs<ReactiveUI.IReactiveObject>> Changing => ((ReactiveObject)this).Changing;

        [Browsable(false)]
        public IObservable<Exception> ThrownExceptions => ((ReactiveObject)this).ThrownExceptions;

        /// <summary>
        /// A FluentValidation result with no errors counts as valid; overrides add the real checks.
        /// </summary>
        public virtual ValidationResult Validate()
        {
            return new ValidationResult();
        }


		private string GetValidImagePath(string value)
		{
			return Path.Combine(CbusDeviceCommonData.CBusDeviceGraphicsDirectory, value);
		}

		/// <summary>
		/// helper function to get the OID entry from a given DB attribute. So one can generate an OID entry (contains only OID) from a given DB attribute map.
		/// </summary>
		/// <param name="dbAttributeInfo"></param>
		/// <returns></returns>
		protected IDictionary<AttribueDetail, IDictionary<string, string>> GetOidEntryFromDbAttribute(IDictionary<AttribueDetail, IDictionary<string, string>> dbAttributeInfo)
		{
			// Returns a map holding only the base entry with its OID. If the base entry or its
			// "OID" key is missing, the map is empty.
			Dictionary<AttribueDetail, IDictionary<string, string>> dbAttribute = new Dictionary<AttribueDetail, IDictionary<string, string>>();

            if (dbAttributeInfo.ContainsKey(AttribueDetail.BaseDbAttribute))
            {
				if (dbAttributeInfo[AttribueDetail.BaseDbAttribute] != null && dbAttributeInfo[AttribueDetail.BaseDbAttribute].ContainsKey("OID"))
                {
                    Dictionary<string, string> oid = new Dictionary<string, string> { { "OID", dbAttributeInfo[AttribueDetail.BaseDbAttribute]["OID"] } };
                    dbAttribute.Add(AttribueDetail.BaseDbAttribute, oid);
                }
            }

			return dbAttribute;
        }

		/// <summary>
		/// create an entry for given db attribute which contain mandatory and/or alias values 
		/// </summary>
		/// <param name="dbAttributeInfo"></param>
		/// <param name="dbAttributes"></param>
		/// <returns></returns>
		protected IDictionary<AttribueDetail, IDictionary<string, string>> GetEntryForGivenDbAttribute(IDictionary<AttribueDetail, IDictionary<string, string>> dbAttributeInfo, IEnumerable<string> dbAttributes)
		{
			// For each AttribueDetail, keeps only the listed names that its map contains. Details
			// with no matches are left out. Example: with {Base:{OID:"7", X:"1"}, Other:{Y:"2"}}
			// and names {"OID"}, the result is {Base:{OID:"7"}}.
			Dictionary<AttribueDetail, IDictionary<string, string>> dbAttribute = new Dictionary<AttribueDetail, IDictionary<string, string>>();

			foreach (var db in dbAttributeInfo)
			{
                Dictionary<string, string> attribute = new Dictionary<string, string>();
				foreach (var dbAtt in dbAttributes)
				{
					if (db.Value.ContainsKey(dbAtt))
					{
						attribute.Add(dbAtt, db.Value[dbAtt]);
					}
				}

                if (attribute.Any())
                {
                    dbAttribute.Add(db.Key, attribute);
                }
			}

			return dbAttribute;
        }
    }
}

namespace IxneNor.CBus.PropertyEditor
{
    public static class BasePropertyEditorObjectExtensions
    {
        /// <summary>
        /// Steps run in order: argument checks, an equality short-circuit with no notification, a
        /// silent write while initialising, and otherwise a raised change followed by an IsModified
        /// notification. Every path returns newvalue.
        /// </summary>
        public static TRet SetPropertyIfChanged<TObj, TRet>(
           this TObj trackableobject,
           ref TRet backingfield,
           TRet newvalue,
           [CallerMemberName] string propertyname = null)
           where TObj : BasePropertyEditorObject
        {
            if (propertyname == null)
            {
                throw new ArgumentNullException(nameof(propertyname));
            }

            // Verify the object implements IReactiveObject
            if (typeof(TObj).GetInterface("IReactiveObject") == null)
            {
                throw new ArgumentException(typeof(TObj).Name + " does not implement IReactiveObject");
            }

            if (EqualityComparer<TRet>.Default.Equals(backingfield, newvalue))
            {
                return newvalue;
            }

            // During initialisation the field is written without notification, so bindings and
            // IsModified are not signalled for loaded values.
            if (trackableobject.IsInitialising)
            {
                backingfield = newvalue;
                return newvalue;
            }

            // set and raise attribute changed
            trackableobject.RaiseAndSetIfChanged(ref backingfield, newvalue, propertyname);

            // Only raises the notification. The value comes from the diff, so setting a property
            // back to its baseline value makes IsModified read false again.
            trackableobject.IsModified = true;

            return newvalue;
        }
    }
}
