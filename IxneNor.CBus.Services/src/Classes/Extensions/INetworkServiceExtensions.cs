/*
 * Maps a network and application address to an application name for display.
 */
using System.Diagnostics.CodeAnalysis;
using IxneNor.CBus.Core;
using IxneNor.CBus.Language;

namespace IxneNor.CBus.Services.Classes.Extensions
{
    public static class INetworkServiceExtensions
    {
        public static string LookupApplicationName(this INetworkService networkService, int networkAddress, int applicationAddress)
        {
                // The unused-address constant and -1 both give the unused name without a lookup; a
                // null service or an application that is not found yields null.
                return (applicationAddress == CBusConstants.UNUSED_APPLICATION_ADDRESS || applicationAddress == -1) ? PropertyEditor.UnusedApplicationName :
                        networkService?.LookupApplication(networkAddress, applicationAddress)?.Name;
        }
    }
}
