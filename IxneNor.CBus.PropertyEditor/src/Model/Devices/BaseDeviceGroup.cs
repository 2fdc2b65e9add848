/*
 * Base for device groups in the property editor that gives each instance a lazily created NLog
 * logger.
 */
using NLog;
using IxneNor.CBus.Language;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace IxneNor.CBus.PropertyEditor.Model.Devices
{
    public class BaseDeviceGroup : BasePropertyEditorObject
    {
        private Logger logger = null;

        public BaseDeviceGroup() : base()
        {

        }

        [Browsable(false)]
        public Logger Log => logger ?? (logger = GetClassLogger());

        public virtual Logger GetClassLogger()
        {
            // Uses the runtime type's name, so each subclass logs under its own name unless it
            // overrides this method.
            return LogManager.GetLogger(GetType().Name);
        }
    }
}
