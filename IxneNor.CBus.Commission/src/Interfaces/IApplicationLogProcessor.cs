using IxneNor.CBus.Models;

namespace IxneNor.CBus.Commission.Interfaces
{
    /// <summary>
    /// Turns one C-Gate application log line into the data the application log shows; one
    /// processor per event category, chosen by LogProcessorProvider.
    /// </summary>
    public interface IApplicationLogProcessor
    {
        ApplicationLogData ProcessLogData(string response);
    }
}
