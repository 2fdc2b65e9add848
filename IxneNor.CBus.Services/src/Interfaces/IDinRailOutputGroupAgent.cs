/*
 * Declares operations on a device identified by project, network and unit address. These include
 * creating applications and groups, filtering attributes for saving, reading extra attributes, and
 * a pre-deployment workflow whose result HasPreDeploymentCheckPassed exposes.
 */
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxneNor.CBus.Services.Interfaces
{
    public interface IDinRailOutputGroupAgent
    {
        Task<IEnumerable<int>> TryCreateApplicationsAndGroupsAsync(string projectname, int networkaddress, int deviceaddress);

        IDictionary<string, string> GetValidAttributesForSaving(IDictionary<string, string> attributes);

        bool HasPreDeploymentCheckPassed { get; }

        Task ExecutePreDeploymentWorkflow(string projectName, string deviceName, int networkAddress, int unitAddress);
        /// <summary>
        /// This overload takes an untyped object and a match flag instead of a device name and
        /// addresses.
        /// </summary>
        Task ExecutePreDeploymentWorkflow(string projectName, object peObject, bool isMatched);

        Task<IDictionary<string, string>> GetExtraAttributesWithValue(string projectname, int networkaddress, int deviceaddress);
    }
}
