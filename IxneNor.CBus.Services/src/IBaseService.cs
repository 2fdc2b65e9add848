/*
 * Contract for services that expose a logger and the method that creates it.
 */
using NLog;

using System.ComponentModel.DataAnnotations;

namespace IxneNor.CBus.Services
{
    public interface IBaseService
    {
        Logger Log { get; }
        Logger GetClassLogger();
    }
}
