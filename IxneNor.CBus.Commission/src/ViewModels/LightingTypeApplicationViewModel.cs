/*
 * View model for one lighting-type application on a network, with a group list and a level list.
 * The constructor hands the addresses and optional services to the base class, loads the localized
 * texts, and then builds the level sort options. The sort labels reuse the address column header
 * text, so the texts must be loaded first. The base class calls the title overrides, which build
 * headings from the group count and from how many groups are checked.
 */
using System.Linq;

using Splat;

using IxneNor.CBus.Commission.Classes;
using IxneNor.CBus.Services;

using IxneNor.CBus.Language;
using DynamicData.Binding;

namespace IxneNor.CBus.Commission.ViewModels
{
    public class LightingTypeApplicationViewModel : BaseApplicationViewModel
    {
        #region Constructor

        /// <summary>
        /// LoadBindingTexts must run before ConfigureLevelSortParameters because two sort labels
        /// join LevelAddressColumnHeaderText to a suffix. In the reverse order those labels would
        /// be built from whatever header value the base class held.
        /// </summary>
        public LightingTypeApplicationViewModel(int networkaddr, int applicationaddr, INetworkService networksvc = null, IProjectService projectsvc = null,
            IDialogService dialogsvc = null, ISchedulerService schedulersvc = null)
            : base(networkaddr, applicationaddr, networksvc, projectsvc, dialogsvc, schedulersvc)
        {
            LoadBindingTexts();
            ConfigureLevelSortParameters();
        }

        #endregion Constructor

        protected override void ConfigureLevelSortParameters()
        {
            // Adds four options in order: address ascending, address descending, name ascending,
            // name descending. Each container also gets the owning collection passed in.
            LevelSortParameters.Add(new SortContainer<BaseLevelRowModel>(LevelSortParameters, LevelAddressColumnHeaderText + Networks.Sort_Ascending, SortExpressionComparer<BaseLevelRowModel>.Ascending(m => m.Address)));
            LevelSortParameters.Add(new SortContainer<BaseLevelRowModel>(LevelSortParameters, LevelAddressColumnHeaderText + Networks.Sort_Descending, SortExpressionComparer<BaseLevelRowModel>.Descending(m => m.Address)));
            LevelSortParameters.Add(new SortContainer<BaseLevelRowModel>(LevelSortParameters, Networks.Sort_NameAscending, SortExpressionComparer<BaseLevelRowModel>.Ascending(m => m.Name)));
            LevelSortParameters.Add(new SortContainer<BaseLevelRowModel>(LevelSortParameters, Networks.Sort_NameDescending, SortExpressionComparer<BaseLevelRowModel>.Descending(m => m.Name)));
            // Selects the first option added, address ascending. FirstOrDefault gives null only if
            // SortItems is empty.
            LevelSortParameters.SelectedItem = LevelSortParameters.SortItems.FirstOrDefault();
        }

        #region Public methods

        /// <summary>
        /// If this is called again after construction, these texts are reassigned, but the sort
        /// labels built in the constructor keep the header text they were created with.
        /// </summary>
        public void LoadBindingTexts()
        {
            CurrentLevelColumnHeaderText = LocalizationTexts.currentlevelcolumnheadertext;
            LevelAddressColumnHeaderText = LocalizationTexts.leveladdresscolumnheadertext;
            LevelSetLevelColumnHeaderText = LocalizationTexts.levelsetlevelcolumnheadertext;
            defaultgroupname = LocalizationTexts.defaultgroupname;
            defaultlevelname = LocalizationTexts.defaultlevelname;
            AddMultipleGroupsName = LocalizationTexts.addmultiplegroupsname;
            AddMultipleGroupsCommandText = LocalizationTexts.addmultiplegroupscommandtext;
            AddMultipleLevelsName = LocalizationTexts.addmultiplelevelsname;
            AddMultipleLevelsCommandText = LocalizationTexts.addmultiplelevelscommandtext;
            deletegroupcaption = LocalizationTexts.deletegroupcaption;
            deletegroupmessage = LocalizationTexts.deletegroupmessage;
            deletelevelcaption = LocalizationTexts.deletelevelcaption;
            deletelevelmessage = LocalizationTexts.deletelevelmessage;
            errorloadinggroups = LocalizationTexts.errorloadinggroupstext;
        }

        #endregion Public methods

        #region Private methods

        protected override string GetGroupsTitle()
        {
            // GroupCount fills the first placeholder of the localized format.
            return string.Format(LocalizationTexts.groupstitleformat, GroupCount);
        }

        protected override string GetLevelsTitle()
        {
            string title;
            // Zero checked groups gives a fixed text. Exactly one gives that group's name and
            // LevelCount; a null SingleItem formats as an empty name. Two or more, for example 3,
            // give a fixed text with no count.
            switch (CheckableGroups.CheckedCount)
            {
                case 0:
                    title = LocalizationTexts.groupsnoneselected;
                    break;

                case 1:
                    title = string.Format(LocalizationTexts.groupsselectedformat, CheckableGroups.SingleItem?.Name, LevelCount);
                    break;

                default:
                    title = LocalizationTexts.groupsmultipleselected;
                    break;
            }
            return title;
        }

        #endregion Private methods
    }
}
