/*
 * Gives each service an NLog logger. The logger is created on the first read of Log and named
 * after the concrete runtime type, so a subclass logs under its own name.
 */
using ReactiveUI;
using NLog;
namespace IxneNor.CBus.Services
{
    public class BaseService : ReactiveObject, IBaseService
    {
        private Logger logger = null;

        public BaseService()
        {
        }

        public Logger Log
        {
            get
            {
                if (logger == null) logger = GetClassLogger();
                return logger;
            }
        }

        public virtual Logger GetClassLogger()
        {
            return LogManager.GetLogger(GetType().Name);
        }


    }//end BaseService

}
