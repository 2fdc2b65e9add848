using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;
using IxneNor.CBus.PropertyEditor.CGate;
using IxneNor.CBus.Services;

namespace IxneNor.CBus.PropertyEditor.Model.Devices.CBus
{
    using PropertyEditor = IxneNor.CBus.Language.PropertyEditor;

    /// <summary>
    /// Eight-channel relay unit that supports four applications. The shared behaviour is in
    /// BaseRELDN.
    /// </summary>
    public class RELDN8A : BaseRELDN
    {
        private const int supportedChannel = 8;
        /// <summary>
        /// This hides the base member of the same name. The value reaches the base only through the
        /// constructor argument.
        /// </summary>
        private new const int supportedApplication = 4;

        #region ctor

        public RELDN8A(
            INetworkService nsvc = null,
            IDialogService dgsvc = null,
            ISchedulerService schsvc = null
            ) : base(supportedChannel, supportedApplication, nsvc, dgsvc, schsvc)
        {
            // Runs after the base constructor and uses the same channel count that was passed to
            // it.
            InitialiseChannels(supportedChannel, schedulerService);
        }

        #endregion

        // Override the method from the base class to include the type of the PE from the derived class,
        // so that in the grid view the user can see what categories can be hidden (if NotBrief for the type of the PE)
        public override IEnumerable<string> GetSortedCategoryList() => new List<string>
        {
            PropertyEditor.ResourceManager.GetString(nameof(PropertyEditor.CategoryApplication)),
            PropertyEditor.ResourceManager.GetString(nameof(PropertyEditor.CategoryChannel)),
            PropertyEditor.ResourceManager.GetString(nameof(PropertyEditor.CategoryInterlockChannels)),
            PropertyEditor.ResourceManager.GetString(nameof(PropertyEditor.CategoryWarnBeforeOff)),
            PropertyEditor.ResourceManager.GetString(nameof(PropertyEditor.CategoryRemoteOnOff)),
            PropertyEditor.ResourceManager.GetString(nameof(PropertyEditor.CategoryErrorReporting)),
            PropertyEditor.ResourceManager.GetString(nameof(PropertyEditor.CategoryMeasurement)),
            PropertyEditor.ResourceManager.GetString(nameof(PropertyEditor.CategoryLogicGroups)),
            PropertyEditor.ResourceManager.GetString(nameof(PropertyEditor.CategoryGlobal)),
            PropertyEditor.ResourceManager.GetString(nameof(PropertyEditor.CategoryUnitIdentification)),
            PropertyEditor.ResourceManager.GetString(nameof(PropertyEditor.CategoryStatus))
        };

        // 2 options to define what category should be expanded by default
        // Option 1 : call base.GetIsExpandedDefaultForCategory and expand category(ies) which is/are not the base one
        // Option 2 : define your own list of CategoryName which should be expanded
        public override bool GetIsExpandedDefaultForCategory(string categoryname) => categoryname == PropertyEditor.CategoryApplication || categoryname == PropertyEditor.CategoryChannel;
    }
}
