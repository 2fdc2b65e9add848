/*
 * Supplies default behaviour for DIN-rail output-group agents; subclasses override the virtual
 * members. By default both pre-deployment workflows mark the check as passed. No applications or
 * groups are created, and no extra attributes are reported. Attributes offered for saving are
 * filtered against a whitelist from `GetValidAttributes`, which subclasses extend.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxneNor.CBus.Services.Interfaces;

namespace IxneNor.CBus.Commission.Services;

public class BaseDinRailOutputGroupAgent : BaseDataService, IDinRailOutputGroupAgent
{
    /// <summary>
    /// Written by the `ExecutePreDeploymentWorkflow` overloads and read through
    /// `HasPreDeploymentCheckPassed`; it is false until a workflow has run.
    /// </summary>
    protected bool _hasPredDeploymentCheckPassed;

    public bool HasPreDeploymentCheckPassed => _hasPredDeploymentCheckPassed;

    public virtual Task<IEnumerable<int>> TryCreateApplicationsAndGroupsAsync(string projectname, int networkaddress, int deviceaddress)
    {
        return Task.FromResult(Enumerable.Empty<int>());
    }

    /// <summary>
    /// Keeps only entries whose key is in the whitelist, ignoring case. For example, `{unitname: X,
    /// Foo: Y}` yields `{unitname: X}`. A null `attributes` returns null, not an empty dictionary.
    /// </summary>
    public virtual IDictionary<string, string> GetValidAttributesForSaving(IDictionary<string, string> attributes)
    {
        var validAttributes = GetValidAttributes();

        return attributes?
            .Where(x => validAttributes.Contains(x.Key, System.StringComparer.OrdinalIgnoreCase))
            .ToDictionary(x => x.Key, x => x.Value);
    }

    public virtual async Task ExecutePreDeploymentWorkflow(string projectName, string deviceName, int networkAddress, int unitAddress)
    {
        _hasPredDeploymentCheckPassed = true;
    }

    public virtual async Task ExecutePreDeploymentWorkflow(string projectName, object peObject, bool isMatched)
    {
        _hasPredDeploymentCheckPassed = true;
    }

    /// <summary>
    /// Returns a new list on each call, so overrides can append to the base result without
    /// affecting other calls.
    /// </summary>
    protected virtual List<string> GetValidAttributes()
    {
        return new List<string>()
        {
            "Application",
            "Application2",
            "Project",
            "UnitAddress",
            "UnitName",
            "SerialNumber",
            "Serial",
            "SerialNo",
            "FirmwareVersion",
            "Version",
            "UnitType",
            "Type",
            "TagName"
        };
    }

    public virtual Task<IDictionary<string, string>> GetExtraAttributesWithValue(string projectname, int networkaddress, int deviceaddress)
    {
        IDictionary<string, string> attributes = new Dictionary<string, string>();

        return Task.FromResult(attributes);
    }
}
