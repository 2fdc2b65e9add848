/*
 * Identifies project parts; None is zero, so a default value means no component.
 */
namespace IxneNor.CBus.Core.Classes
{
    public enum ProjectComponents
    { 
        None,
        PE,
        DeploymentQueue,
        FirmwareUpdate
    }
}
