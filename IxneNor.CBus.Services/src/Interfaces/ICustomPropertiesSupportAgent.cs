/*
 * Declares one asynchronous operation that creates extra properties for a unit when needed. Its
 * isDeviceAddition flag defaults to true.
 */
using System.Threading.Tasks;

namespace IxneNor.CBus.Services.Interfaces
{
    public interface ICustomPropertiesSupportAgent
    {
        Task CreateExtraPropertiesIfRequired(string projectName, string unittype, string deviceoid, int networkAddressnetworkAddress, int unitAddress, bool isDeviceAddition = true);
    }
}
