/*
 * Gives devices whose Application1 to Application4 properties select applications that can exclude
 * one another a shared base, with the exclusion list and the supported names supplied by each
 * subclass. ApplicationsToExclude filters the subclass list per property, and
 * IsUserWillingToCreateGroup asks the user, through the dialog service, before a missing group is
 * created. The four application properties are forced editable, visible, enabled and given a
 * standard value list, while every other property falls through to CBusDevice.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices {
    using IxneNor.CBus.Language;
    using IxneNor.CBus.Services;
    using Splat;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Collections.Generic;
    using ActiproSoftware.Windows.Controls.Grids.PropertyEditors;
    using System.Threading.Tasks;
    using IxneNor.CBus.PropertyEditor.Editors;
    using NLog;
    using System.Collections.Concurrent;

    /// <summary>
    /// This class is used to provide a base implementation for devices that support applications the exclude one on another (2061 N Switch like)
    /// </summary>
    public abstract class ApplicationSupportingDevices : CBusDevice {
        
        /// <summary>
        /// Taken from the constructor argument or, when none is passed, resolved from the Splat
        /// locator.
        /// </summary>
        protected INetworkService networkService;
        protected IDialogService dialogService;

        protected abstract IList<string> GetSupportedApplicationNameFromTarget();

        protected abstract IList<int> GetApplicationToExcludeFromTarget(string propertyName);

        /// <summary>
        /// Passing services lets a caller supply its own implementations; the defaults come from
        /// the locator at construction time only.
        /// </summary>
        public ApplicationSupportingDevices(INetworkService nsvc = null, IDialogService dgsvc = null) {
            this.networkService = nsvc ?? Locator.Current.GetService<INetworkService>();
            this.dialogService = dgsvc ?? Locator.Current.GetService<IDialogService>();
        }


        /// <summary>
        /// Only Application1 may keep 255 in its exclusion list; for any other property it is
        /// dropped. Example: a subclass returning {56, 255} gives {56} for "Application2" but {56,
        /// 255} for "Application1". When nothing is removed, the subclass's own list is returned
        /// rather than a new one.
        /// </summary>
        protected IList<int> ApplicationsToExclude(string propertyName) {
            IList<int> excluded = GetApplicationToExcludeFromTarget(propertyName);
            if (propertyName != "Application1") { // : All Application(A) i.e. 255 -> address zero span mode everything forwarded
                if (excluded.Contains(255)) {
                    excluded = excluded.Where(a => a != 255).ToList();
                }
            }
            return excluded;
        }
        /// <summary>
        /// Shows a Yes/No confirmation with Yes as the default, naming the new application in the
        /// description text, and returns true only when the dialog reason is Yes.
        /// ConfigureAwait(true) resumes on the captured context after the dialog closes.
        /// </summary>
        protected async Task<bool> IsUserWillingToCreateGroup(string newApplicationName) {
            DialogResult result = await dialogService.ShowCustomDialogAsync(Language.Common.Confirmation, Language.PropertyEditor.AddMissingGroupsCaption, string.Format(Language.PropertyEditor.AddMissingGroupsDescription, newApplicationName), new DialogButton[] { DialogButton.Yes, DialogButton.No }, DialogButton.Yes, DialogType.Confirmation).ConfigureAwait(true);
            return result.Reason == DialogReason.Yes;
        }


        /// <summary>
        /// Application1 to Application4 are always editable here, even if the base would mark them
        /// read-only.
        /// </summary>
        public override bool GetPropertyReadOnly(string propertyname) {
            switch (propertyname) {
                case "Application1":
                case "Application2":
                case "Application3":
                case "Application4":
                    return false;

                default:
                    return base.GetPropertyReadOnly(propertyname);
            }
        }

        public override bool GetPropertyVisibility(string propertyname) {
            switch (propertyname) {
                case "Application1":
                case "Application2":
                case "Application3":
                case "Application4":
                    return true;

                default:
                    return base.GetPropertyVisibility(propertyname);
            }
        }

        public override bool GetPropertyEnabled(string propertyname) {
            switch (propertyname) {
                case "Application1":
                case "Application2":
                case "Application3":
                case "Application4":
                    return true;

                default:
                    return base.GetPropertyEnabled(propertyname);
            }
        }

        /// <summary>
        /// Standard values make the grid offer a list of choices for each of the four application
        /// properties.
        /// </summary>
        public override bool GetPropertyHasStandardValues(string propertyName) {
            switch (propertyName) {
                case "Application1":
                case "Application2":
                case "Application3":
                case "Application4":
                    return true;
                default:
                    return base.GetPropertyHasStandardValues(propertyName);
            }
        }
    }
}
