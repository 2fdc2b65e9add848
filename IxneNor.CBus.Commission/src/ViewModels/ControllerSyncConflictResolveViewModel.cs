/*
 * Builds two parallel lists of display rows that set project values beside controller values for a
 * controller sync conflict dialog. The constructor pairs entries that share a key in the project
 * and controller dictionaries: tag maps first, then conflicting levels, then differing object
 * settings. Each difference adds one row to each list, so index i of ProjectItems and of
 * ControllerItems describes the same conflict. UpdatedDeviceTags and UpdateConflictedErrorObjs
 * append more pairs after construction. Objects with a differing device type are collected for
 * GetObjectsNeedsToSkip, and Continue sets DialogResult to true.
 */
namespace IxneNor.CBus.Commission.ViewModels
{
    using DynamicData;

    using ReactiveUI;

    using IxneNor.CBus.Core;
    using IxneNor.CBus.Models;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive;
    using System.Threading.Tasks;

    public class ControllerSyncConflictResolveViewModel : ValidatableViewModel
    {
        #region Fields
        private bool dialogresult;
        /// <summary>
        /// Staging lists filled in during construction. They are copied into the observable
        /// collections only once the tag map, level and object rows are all added.
        /// </summary>
        private List<ConflictObjectModel> projectitemslists;
        private List<ConflictObjectModel> controlleritemslists;
        /// <summary>
        /// Kept only to report DuplicateItemCount. A null list gives a count of zero.
        /// </summary>
        private List<CacCBusTagmapExt> duplicatetags;
        private bool ispulloperation;
        #endregion

        #region Properties
        public bool DialogResult { get => dialogresult; set => this.RaiseAndSetIfChanged(ref dialogresult, value); }

        public ObservableCollection<ConflictObjectModel> ProjectItems { get; private set; } = new ObservableCollection<ConflictObjectModel>();
        public ObservableCollection<ConflictObjectModel> ControllerItems { get; private set; } = new ObservableCollection<ConflictObjectModel>();
        /// <summary>
        /// Set by GetUnEqualProperties when a device type differs. It is only ever set to the
        /// negation of IsPullOperation, so it never becomes true on a pull.
        /// </summary>
        public bool ErrorDeviceTypeConflictExist { get; private set; } = false;
        public int DuplicateItemCount { get => duplicatetags?.Count ?? 0; }
        public bool IsPullOperation { get => ispulloperation; }
        public string DeviceName { get; private set; }
        public string IpAddress { get; private set; }
        public ReactiveCommand<Unit, Unit> Continue { get; private set; }
        #endregion

        #region private fields
        /// <summary>
        /// Project addresses of objects whose device type differs. The same address can be added
        /// more than once if it is compared more than once.
        /// </summary>
        private List<string> objsneedstoskip = new List<string>();
        #endregion

        #region Constructor
        public ControllerSyncConflictResolveViewModel(string deviceName, string ipAddress, Dictionary<string, CacCBusTagmapExt> dbconflicttagmap, Dictionary<string, CacCBusTagmapExt> controllerconflicttagmap, Dictionary<string, CacObjTag> dbconflictobjs, Dictionary<string, CacObjTag> controllerconflictobjs, Dictionary<string, CacCBusTagmapExt> dbconflictlevels, Dictionary<string, CacCBusTagmapExt> controlconflictlevels, List<CacCBusTagmapExt> duplicateTags, bool isPullOperation = false)
        {
            DeviceName = deviceName;
            IpAddress = ipAddress;
            Continue = ReactiveCommand.Create(ExecuteContinue);
            projectitemslists = new List<ConflictObjectModel>();
            controlleritemslists = new List<ConflictObjectModel>();
            duplicatetags = duplicateTags;
            ispulloperation = isPullOperation;
            // The fill awaits nothing that yields, so ProjectItems and ControllerItems are complete
            // when the constructor returns: the sync reads their count at once to decide whether to
            // show the window. An exception thrown during the fill is raised to the caller of the
            // constructor.
            InitializeResolveItemsList(dbconflicttagmap, controllerconflicttagmap, dbconflictobjs, controllerconflictobjs, dbconflictlevels, controlconflictlevels).GetAwaiter().GetResult();
        }
        #endregion

        #region Methods
        private async Task InitializeResolveItemsList(Dictionary<string, CacCBusTagmapExt> dbconflicttagmap, Dictionary<string, CacCBusTagmapExt> controllerconflicttagmap, Dictionary<string, CacObjTag> dbconflictobjs, Dictionary<string, CacObjTag> controllerconflictobjs, Dictionary<string, CacCBusTagmapExt> dbconflictlevels, Dictionary<string, CacCBusTagmapExt> controlconflictlevels)
        {
            // Tag map rows are produced only when both dictionaries are non-empty. Keys found on
            // one side only produce no row, and rows follow the enumeration order of the project
            // dictionary.
            if (dbconflicttagmap?.Any() == true && controllerconflicttagmap?.Any() == true)
            {
                foreach (KeyValuePair<string, CacCBusTagmapExt> dbtagmap in dbconflicttagmap)
                {
                    if (controllerconflicttagmap.ContainsKey(dbtagmap.Key))
                    {
                        projectitemslists.Add(new ConflictObjectModel(dbtagmap.Value.CBusTagmap, dbtagmap.Value.Address));
                        var controllertagmap = controllerconflicttagmap[dbtagmap.Key];
                        controlleritemslists.Add(new ConflictObjectModel(controllertagmap.CBusTagmap, controllertagmap.Address));
                    }
                }
            }
            // Level rows are appended after the tag map rows and before the object property rows,
            // which fixes the row order in both lists.
            await UpdateConflictedLevels(dbconflictlevels, controlconflictlevels);
            if (dbconflictobjs?.Any() == true)
            {
                foreach (KeyValuePair<string, CacObjTag> dbobj in dbconflictobjs)
                {
                    if (dbobj.Value == null || !controllerconflictobjs.ContainsKey(dbobj.Key))
                    {
                        continue;
                    }

                    var controllerobj = controllerconflictobjs[dbobj.Key];
                    if (controllerobj == null) { continue; }
                    // One row pair is added per differing property. For example, if both
                    // Pollinterval and Lightsourcelife differ, the same two objects give two
                    // pairs, each showing one property.
                    List<string> unequalproperties = GetUnEqualProperties(dbobj.Value, controllerobj);
                    foreach (var unequalprop in unequalproperties)
                    {
                        projectitemslists.Add(new ConflictObjectModel(dbobj.Value, unequalprop));
                        controlleritemslists.Add(new ConflictObjectModel(controllerobj, unequalprop));
                    }
                }
            }
            // AddRange comes from DynamicData and appends the staged rows to the bound collections
            // in the same order.
            ProjectItems.AddRange(this.projectitemslists);
            ControllerItems.AddRange(this.controlleritemslists);
        }
        /// <summary>
        /// Matches levels between controller and project entries that share a key. On a pull, the
        /// controller's conflict levels are looked up among the project's full Levels; otherwise
        /// the project's conflict levels are searched with the controller's full Levels. Levels
        /// match on Value, and each match adds a pair named Group/Text. For example, a controller
        /// level with Value 5 and Text Bright against a project level with Value 5 and Text Full
        /// gives rows Group/Bright and Group/Full.
        /// </summary>
        private async Task UpdateConflictedLevels(Dictionary<string, CacCBusTagmapExt> dbconflictlevels, Dictionary<string, CacCBusTagmapExt> controlconflictlevels)
        {
            if (controlconflictlevels?.Any() == true)
            {
                foreach (var item in controlconflictlevels)
                {
                    // Controller entries with no project entry under the same key are skipped.
                    if (!dbconflictlevels.ContainsKey(item.Key)) { continue; }
                    var dbitem = dbconflictlevels[item.Key];
                    var controlitem = item.Value;
                    var conflictedlevels = ispulloperation ? controlitem.CBusTagmap.GetConflictLevels() : controlitem.CBusTagmap.Levels;
                    var dbconflictedlevels = ispulloperation ? dbitem.CBusTagmap.Levels : dbitem.CBusTagmap.GetConflictLevels();
                    // A side with no level list produces no rows for that key.
                    if (conflictedlevels == null || dbconflictedlevels == null) { continue; }
                    foreach (var conflictedlevel in conflictedlevels)
                    {
                        var dblevel = dbconflictedlevels.FirstOrDefault(x => x.Value == conflictedlevel.Value);
                        if (dblevel == null) { continue; }
                        controlleritemslists.Add(new ConflictObjectModel(controlitem.CBusTagmap.Network, controlitem.CBusTagmap.Application, controlitem.CBusTagmap.Group + "/" + conflictedlevel.Text, controlitem.Address));
                        projectitemslists.Add(new ConflictObjectModel(dbitem.CBusTagmap.Network, dbitem.CBusTagmap.Application, dbitem.CBusTagmap.Group + "/" + dblevel.Text, dbitem.Address));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the names of differing settings, which ConflictObjectModel's switch uses to pick
        /// the value to show. The device type check also adds the project address to the skip list
        /// and updates ErrorDeviceTypeConflictExist.
        /// </summary>
        private List<string> GetUnEqualProperties(CacObjTag dbobj, CacObjTag controllerobj)
        {
            List<string> properties = new List<string>();
            if (dbobj == null || controllerobj == null) return properties;
            if (dbobj.Durationtesttimeout != controllerobj.Durationtesttimeout)
            {
                properties.Add("Durationtesttimeout");
            }
            if (dbobj.Timeoutperiod != controllerobj.Timeoutperiod)
            {
                properties.Add("Timeoutperiod");
            }
            if (dbobj.Pollinterval != controllerobj.Pollinterval)
            {
                properties.Add("Pollinterval");
            }
            if (dbobj.Lightsourcelife != controllerobj.Lightsourcelife)
            {
                properties.Add("Lightsourcelife");
            }
            // When the project Groupaddress is null, the null-conditional gives null rather than
            // false, so no difference is reported whatever the controller holds.
            if (dbobj.Groupaddress?.Equals(controllerobj.Groupaddress) == false)
            {
                properties.Add("Groupaddress");
            }
            // Only CbeDevicetype is compared, and only when both Errorparams exist and differ as a
            // whole. Other Errorparams differences add no row.
            if ((dbobj.Errorparams != null && controllerobj.Errorparams != null) && dbobj.Errorparams?.Equals(controllerobj.Errorparams) == false)
            {
                if(dbobj.Errorparams.CbeDevicetype?.Equals(controllerobj?.Errorparams?.CbeDevicetype) == false)
                {
                    properties.Add("CbeDevicetype");
                    // The project object's address is recorded, not the controller's.
                    objsneedstoskip.Add(dbobj.Address);
                    this.ErrorDeviceTypeConflictExist = !this.IsPullOperation;
                }
            }
            return properties;
        }

        private void ExecuteContinue()
        {
            DialogResult = true;
        }

        /// <summary>
        /// Returns the live list, so rows added later through UpdateConflictedErrorObjs also appear
        /// in it.
        /// </summary>
        public List<string> GetObjectsNeedsToSkip()
        {
            return objsneedstoskip;
        }

        /// <summary>
        /// Adds rows straight to the bound collections after construction. The dictionary key, not
        /// the tag's Address, becomes the row address, and keys missing from the controller side
        /// are skipped.
        /// </summary>
        internal void UpdatedDeviceTags(Dictionary<string, CacCBusTagmapExt> conflicteddbdevicetags, Dictionary<string, CacCBusTagmapExt> conflictedcontroldevicetags)
        {
            foreach (var item in conflicteddbdevicetags)
            {
                if (conflictedcontroldevicetags.ContainsKey(item.Key))
                {
                    this.ProjectItems.Add(new ConflictObjectModel(item.Value.CBusTagmap, item.Key));
                    this.ControllerItems.Add(new ConflictObjectModel(conflictedcontroldevicetags[item.Key].CBusTagmap, item.Key));
                }
            }
        }

        /// <summary>
        /// Repeats the constructor's object comparison but appends directly to ProjectItems and
        /// ControllerItems. It can therefore also add to the skip list and set
        /// ErrorDeviceTypeConflictExist.
        /// </summary>
        internal void UpdateConflictedErrorObjs(Dictionary<string, CacObjTag> conflicteddberrorobjs, Dictionary<string, CacObjTag> conflictedcontrolerrorobjs)
        {
            if(conflicteddberrorobjs?.Any() == true)
            {
                foreach (var dbobj in conflicteddberrorobjs)
                {
                    if (dbobj.Value == null || !conflictedcontrolerrorobjs.ContainsKey(dbobj.Key))
                    {
                        continue;
                    }

                    var controllerobj = conflictedcontrolerrorobjs[dbobj.Key];
                    if (controllerobj == null) { continue; }
                    List<string> unequalproperties = GetUnEqualProperties(dbobj.Value, controllerobj);
                    foreach (var unequalprop in unequalproperties)
                    {
                        this.ProjectItems.Add(new ConflictObjectModel(dbobj.Value, unequalprop));
                        this.ControllerItems.Add(new ConflictObjectModel(controllerobj, unequalprop));
                    }
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// One display row of the conflict dialog: where the item is, what it is called and, for object
    /// settings, which property differs and its value.
    /// </summary>
    public class ConflictObjectModel
    {
        public string Address { get; set; }

        public string Network { get; set; }

        public string Application { get; set; }

        public string Name { get; set; }

        public string ObjectProperty { get; set; }

        public ConflictObjectModel(CBusTagmapTag tagmap, string address)
        {
            // A null tag map leaves every property null, including Address, even when an address
            // is passed.
            if (tagmap == null) return;
            Address = address;
            Network = tagmap?.Network;
            Application = tagmap?.Application;
            // Group Hall with Subgroup Lights gives Hall/Lights; an empty Subgroup gives Hall
            // alone.
            Name = string.IsNullOrEmpty(tagmap?.Subgroup) ? tagmap?.Group : tagmap?.Group + "/" + tagmap?.Subgroup;
        }

        public ConflictObjectModel(string networkname, string applicationname, string displayname, string address)
        {
            Address = address;
            Network = networkname;
            Application = applicationname;
            Name = displayname;
        }

        /// <summary>
        /// Location and name come from the object's tag map through the first constructor, so an
        /// object without a tag map gets a row with no address either.
        /// </summary>
        public ConflictObjectModel(CacObjTag objTag, string propertyname) : this(objTag?.Cbustagmap, objTag?.Address)
        {
            if (objTag == null || string.IsNullOrEmpty(propertyname)) return;

            // A property name not listed here leaves ObjectProperty null.
            switch (propertyname)
            {
                case "Durationtesttimeout":
                    ObjectProperty = $"{propertyname} : {objTag.Durationtesttimeout}";
                    break;
                case "Timeoutperiod":
                    ObjectProperty = $"{propertyname} : {objTag.Timeoutperiod}";
                    break;
                case "Groupaddress":
                    ObjectProperty = $"{propertyname} : {objTag.Groupaddress}";
                    break;
                case "Pollinterval":
                    ObjectProperty = $"{propertyname} : {objTag.Pollinterval}";
                    break;
                case "Lightsourcelife":
                    ObjectProperty = $"{propertyname} : {objTag.Lightsourcelife}";
                    break;
                case "CbeDevicetype":
                    var objdevicetype = objTag?.Errorparams?.CbeDevicetype;
                    // A null or non-numeric device type becomes -1 before it is turned into
                    // display text.
                    int deviceType = int.TryParse(objdevicetype, out deviceType) ? deviceType : -1;
                    ObjectProperty = $"Device Type : {CBusUtilities.GetDeviceTypeString(deviceType)}";
                    break;
            }
        }
    }
}
