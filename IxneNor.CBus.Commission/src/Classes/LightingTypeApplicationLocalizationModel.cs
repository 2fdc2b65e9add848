/*
 * Carries the texts of one lighting-type application screen as plain settable strings, with no
 * logic of its own. A property its builder does not set stays null, so a screen reading it gets
 * null rather than an empty string.
 */
namespace IxneNor.CBus.Commission.Classes
{
    /// <summary>
    /// The wording a lighting-type application screen shows for its groups and levels; one set per
    /// application kind (generic lighting, trigger, enable, emergency), built by
    /// LevelPropertyEditorControlHandler.GetApplicationTexts.
    /// </summary>
    public class LightingTypeApplicationLocalizationModel
    {
        /// <summary>
        /// The group and level texts come in pairs (add, edit, delete, default name, address and
        /// name labels), one wording for each kind of entry on the same screen.
        /// </summary>
        public string addgroup { get; set; }
        public string addlevel { get; set; }
        public string addmultiplegroupscommandtext { get; set; }
        public string addmultiplegroupsname { get; set; }
        public string addmultiplelevelscommandtext { get; set; }
        public string addmultiplelevelsname { get; set; }
        public string currentlevelcolumnheadertext { get; set; }
        public string defaultgroupname { get; set; }
        public string defaultlevelname { get; set; }
        public string deletegroupcaption { get; set; }
        public string deletegroupmessage { get; set; }
        public string deletelevelcaption { get; set; }
        public string deletelevelmessage { get; set; }
        public string editgroup { get; set; }
        public string editlevel { get; set; }
        public string errorloadinggroupstext { get; set; }
        public string groupaddresslabeltext { get; set; }
        public string groupnamelabeltext { get; set; }
        /// <summary>
        /// The three groups-selected texts cover the cases of no selection, several selected, and a
        /// pattern for the selected count or name.
        /// </summary>
        public string groupsmultipleselected { get; set; }
        public string groupsnoneselected { get; set; }
        public string groupsselectedformat { get; set; }
        public string groupstitleformat { get; set; }
        public string leveladdresscolumnheadertext { get; set; }
        public string leveladdresslabeltext { get; set; }
        public string levelnamelabeltext { get; set; }
        public string levelsetlevelcolumnheadertext { get; set; }
    }
}
