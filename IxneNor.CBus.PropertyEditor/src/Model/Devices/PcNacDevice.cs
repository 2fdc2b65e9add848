/*
 * Declares a device type that adds nothing to CBusDevice and only calls its parameterless
 * constructor.
 */
namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public class PcNacDevice : CBusDevice
    {
        #region Constructors

        public PcNacDevice()
            : base()
        {
        }

        #endregion Constructors
    }
}
