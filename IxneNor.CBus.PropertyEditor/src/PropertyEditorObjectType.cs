/*
 * Lists the kinds of object the property editor can show. Each member carries a Display name for
 * the user interface, and the members are numbered implicitly from None at 0 up to CBusTrigger at
 * 14.
 */
using System.ComponentModel.DataAnnotations;
using IxneNor.CBus.PropertyEditor;

#nullable enable
namespace IxneNor.CBus.PropertyEditor
{
    /// <summary>
    /// Only None has an explicit value. Inserting a member anywhere shifts the number of every
    /// member after it, which matters to any code that stores the number.
    /// </summary>
    public enum PropertyEditorObjectType
    {
        [Display(Name = "None")]
        None = 0,

        [Display(Name = "Project")]
        Project,

        [Display(Name = "C-Bus Network")]
        CBusNetwork,

        [Display(Name = "DALI Line")]
        DaliLine,

        [Display(Name = "Application")]
        Application,

        [Display(Name = "Group")]
        Group,

        [Display(Name = "Level")]
        Level,

        [Display(Name = "C-Bus Device")]
        CBusDevice,

        [Display(Name = "DALI Device")]
        DaliDevice,

        [Display(Name = "DALI Channel")]
        DaliChannel,

        /// <summary>
        /// This shares the display name C-Bus Device with CBusDevice, so the two can only be told
        /// apart by value, 7 for CBusDevice against 10 for this one.
        /// </summary>
        [Display(Name = "C-Bus Device")]
        CBusDeviceGroup,

        [Display(Name = "C-Bus Unit")]
        CBusUnit,

        [Display(Name = "C-Bus Network Group")]
        CBusNetworkGroup,

        /// <summary>
        /// The display text reads Master Application, while the identifier keeps the Old prefix.
        /// </summary>
        [Display(Name = "Master Application")]
        OldMasterApplication,

        [Display(Name = "C-Bus Trigger")]
        CBusTrigger
    }
}
