namespace IxneNor.CBus.Models
{
    /// <summary>
    /// Common type of the settings a firmware updater is given for one upgrade.
    /// </summary>
    public interface IFirmwareUpgradeArgs
    {
    }
}
