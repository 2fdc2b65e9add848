/*
 * Holds an API name, version and last-change text as observable properties that raise change
 * notifications through ReactiveUI only when a value differs.
 */
using ReactiveUI;

using IxneNor.CBus.Models;

namespace IxneNor.CBus.CGate;

public class ApiVersion : BaseModel
{
    private string api = string.Empty;
    private string lastchange = string.Empty;
    private string version = string.Empty;

    public ApiVersion()
    {
    }

    public ApiVersion(string api, string version)
    {
        Api = api;
        Version = version;
    }

    /// <summary>
    /// Chains to the two-argument constructor, so Api and Version are set before LastChange.
    /// </summary>
    public ApiVersion(string api, string version, string lastchange) : this(api, version)
    {
        LastChange = lastchange;
    }

    public string Api
    {
        get => api;
        set => this.RaiseAndSetIfChanged(ref api, value);
    }

    public string LastChange
    {
        get => lastchange;
        set => this.RaiseAndSetIfChanged(ref lastchange, value);
    }

    public string Version
    {
        get => version;
        set => this.RaiseAndSetIfChanged(ref version, value);
    }
}
