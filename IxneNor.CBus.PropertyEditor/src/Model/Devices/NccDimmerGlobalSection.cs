/*
 * Adds a "disable dimmer mode change" flag to the common global section of a device. The flag is
 * stored as the pp attribute "DimmerModeChangeDisable", which is read in InitialiseFromAttributes
 * after the base section has loaded its own values and written back as "1" or "0" in
 * SerialiseAllAttributes. Edits report the modified state by raising IsModified on the parent
 * device.
 */
using DataHelper = IxneNor.CBus.Core.DataHelper;
using IxneNor.CBus.Language;
using IxneNor.CBus.Services;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using DynamicData;
using System.Collections.Generic;
using ApplicationResources = IxneNor.CBus.Language.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model.CBus;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public class NccDimmerGlobalSection : NccGlobalSection
    {
        private bool disableDimmerModeChange;

        public NccDimmerGlobalSection(IPropertyEditorObject parentPEObject, INetworkService nsvc, ILiveNetworkService lnsvc, IDeviceService dvsvc, IDialogService dgsvc, ISchedulerService srsvc)
            : base(parentPEObject, nsvc, lnsvc, dvsvc, dgsvc, srsvc)
        {
            // Adds this section's key to the base's list of global pp attribute names, alongside
            // the names the base already holds.
            this.globalSectionPpAttributesName.Add("DimmerModeChangeDisable");
        }

        [Browsable(true)]
        [Display(GroupName = "CategoryGlobal",
            ShortName = nameof(ApplicationResources.DisableDimmerModeChange),
            Description = nameof(ApplicationResources.DisableDimmerModeChangeDescription),
            Order = (int)NccGlobalSectionDisplayOrder.PropertyEditorlDisableDimmerModeChange,
            ResourceType = typeof(ApplicationResources))]
        public bool DisableDimmerModeChange
        {
            get => disableDimmerModeChange;
            set => this.SetPropertyIfChanged(ref disableDimmerModeChange, value);
        }
        public override void InitialiseFromAttributes(IDictionary<AttribueDetail, IDictionary<string, string>> attributes, IDictionary<string, string> ppattributes, IDictionary<string, string> customattributes, IDictionary<int, IDictionary<string, string>> daliattributes, bool isInitializing = true, bool isCancel = false)
        {
            base.InitialiseFromAttributes(attributes, ppattributes, customattributes, daliattributes, isInitializing, isCancel);

            // The flags are set after the base call so that the setter below runs in initialising
            // or cancel mode. The finally block clears them even if the conversion throws.
            IsInitialising = isInitializing;
            IsCancel = isCancel;

            try
            {
                if (ppattributes != null)
                {
                    #region InitialiseFromDBAndPP

                    // If the key is absent, the property keeps its current value and is not reset
                    // to false.
                    if (ppattributes.ContainsKey("DimmerModeChangeDisable"))
                    {
                        DisableDimmerModeChange = DataHelper.ConvertToBoolean(ppattributes["DimmerModeChangeDisable"]);
                    }
                    #endregion InitialiseFromDBAndPP
                }
            }
            finally
            {
                IsInitialising = false;
                IsCancel = false;
            }
        }

        public override void SerialiseAllAttributes(out IDictionary<AttribueDetail, IDictionary<string, string>> dbattributes, out IDictionary<string, string> ppattributes, out IDictionary<string, string>
                                                   customattributes, out IDictionary<int, IDictionary<string, string>> daliattributes)
        {
            #region DBAndPPSerialise
            base.SerialiseAllAttributes(out dbattributes, out ppattributes, out customattributes, out daliattributes);
            // Always writes the key, as "1" for true and "0" for false.
            ppattributes["DimmerModeChangeDisable"] = DisableDimmerModeChange ? "1" : "0";
            #endregion DBAndPPSerialise
        }

        public override bool GetPropertyReadOnly(string propertyname)
        {
            switch (propertyname)
            {
                case nameof(DisableDimmerModeChange):
                    // The flag is always editable in the grid; other names defer to the base
                    // section.
                    return false;
                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }

        protected override void SetIsModified()
        {
            // Raises IsModified on the parent device, so its modified state is re-read whenever
            // this section reports a change.
            this.parentDevice.RaisePropertyChanged(nameof(BasePropertyEditorObject.IsModified));
        }
    }
}
