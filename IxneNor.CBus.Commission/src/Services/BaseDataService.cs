/*
 * Writes custom name/value properties into the C-Gate project database and checks the C-Gate
 * connection first. The `CGate` property is the shared channel for all of this. It is resolved
 * lazily from the Splat locator unless a subclass assigns one. Custom properties live under a
 * `CustomProperties` node beneath a parent path. The `_Create` methods add new nodes and entries
 * without checking what exists. The `_Try` methods first query the database with a get-array
 * command and create only what is missing. On an existing entry, the `_Try` path overwrites only
 * the value. Each multi-property method resolves the node path once and passes it through every
 * per-property call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Language;
using IxneNor.CBus.Models;
using Splat;
using IxneNor.CBus.CGate;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Services;
using JsonSerializer = System.Text.Json.JsonSerializer;
using CGateLanguage = IxneNor.CBus.Language.CGate;

namespace IxneNor.CBus.Commission.Services;

public class BaseDataService : BaseService
{
    /// <summary>
    /// Backing field for `CGate`; stays null until the first get or an explicit set.
    /// </summary>
    private ICGateService _cgate;

    /// <summary>
    /// The first get asks the Splat locator for an `ICGateService` and caches it. If none is
    /// registered the result is null, and the lookup runs again on the next get.
    /// </summary>
    public ICGateService CGate { get => _cgate ??= Locator.Current.GetService<ICGateService>(); protected set => _cgate = value; }

    /// <summary>
    /// Separates two failures: a null service means no service could be resolved, while
    /// `IsConnected` false means one exists but has no live connection. Both throw
    /// `ConnectionException` with different messages.
    /// </summary>
    public void CheckCGateConnection()
    {
        if (CGate == null)
        {
            throw new ConnectionException(CGateLanguage.Error_Connection_NotAvailable);
        }
        if (!CGate.IsConnected)
        {
            throw new ConnectionException(CGateLanguage.Error_Connection_NotConnected);
        }
    }

    /// <summary>
    /// A null or empty `customs` returns before any database command, so no empty
    /// `CustomProperties` node is created. Null elements are skipped rather than rejected.
    /// </summary>
    protected async Task _CreateMultipleCustomProperties(IEnumerable<CustomProperty> customs, string parentpath, string custompropertiespath = null)
    {
        Log.Trace("Entered _CreateMultipleCustomProperties");

        if (customs == null || !customs.Any())
        {
            return;
        }

        // Callers that already created the node can pass its path to avoid adding a second
        // `CustomProperties` node under the same parent.
        if (string.IsNullOrEmpty(custompropertiespath))
        {
            custompropertiespath = await _CreateCustomPropertiesAsync(parentpath);
        }

        foreach (var customproperty in customs)
        {
            if (customproperty != null)
            {
                custompropertiespath = await _CreateCustomPropertyNameValueAsync(customproperty, custompropertiespath);
            }
        }

        Log.Trace("Exited _CreateMultipleCustomProperties");
    }

    /// <summary>
    /// Only null is rejected; an empty `parentpath` still sends the add command. The returned path
    /// is built by concatenation, e.g. `//P/!5` gives `//P/!5/CustomProperties`.
    /// </summary>
    protected async Task<string> _CreateCustomPropertiesAsync(string parentpath)
    {
        Log.Trace("Entered _CreateCustomPropertiesAsync");
        try
        {
            if (parentpath == null)
            {
                throw new ArgumentNullException(nameof(parentpath));
            }

            await CGate.SendDBAddSafeCommandAsync(parentpath, "CustomProperties");

            return parentpath + "/CustomProperties";
        }
        finally
        {
            Log.Trace("Exited _CreateCustomPropertiesAsync");
        }
    }

    /// <summary>
    /// Throws `ArgumentNullException` for a null property, a null node path, or a null or empty
    /// `Name`, before any command is sent. It returns the node path unchanged so callers can chain
    /// it through a loop.
    /// </summary>
    protected async Task<string> _CreateCustomPropertyNameValueAsync(CustomProperty customproperty, string custompropertiespath)
    {
        Log.Trace("Entered _CreateCustomPropertyNameValueAsync");

        if (customproperty == null)
        {
            throw new ArgumentNullException(nameof(customproperty));
        }
        if (custompropertiespath == null)
        {
            throw new ArgumentNullException(nameof(custompropertiespath));
        }
        if (string.IsNullOrEmpty(customproperty?.Name))
        {
            throw new ArgumentNullException(nameof(customproperty.Name));
        }

        try
        {
            await CGate.SendDBAddSafeCommandAsync(custompropertiespath, "CustomProperty");

            // The new entry is selected through a `Name=` selector. `Value` is therefore written
            // while that selector still matches, and `Name` is written last, after which the same
            // path would no longer select the entry.
            var custompath = custompropertiespath + "/CustomProperty[Name=]";
            await CGate.SendDBSetCommandAsync(custompath + "/Value", customproperty.Value);
            await CGate.SendDBSetCommandAsync(custompath + "/Name", customproperty.Name);

            return custompropertiespath;
        }
        finally
        {
            Log.Trace("Exited _CreateCustomPropertyNameValueAsync");
        }
    }

    /// <summary>
    /// Unlike `_CreateMultipleCustomProperties`, this path can run repeatedly against the same
    /// parent: the node and each entry are looked up before anything is added.
    /// </summary>
    protected async Task _TryCreateMultipleCustomProperties(IEnumerable<CustomProperty> customs, string parentpath)
    {
        Log.Trace("Entered _TryCreateMultipleCustomProperties");

        if (customs == null || !customs.Any())
        {
            return;
        }

        var custompropertiespath = await _TryCreateCustomPropertiesAsync(parentpath);

        foreach (var customproperty in customs)
        {
            if (customproperty != null)
            {
                custompropertiespath = await _TrySetCustomPropertyNameValueAsync(customproperty, custompropertiespath);
            }
        }

        Log.Trace("Exited _TryCreateMultipleCustomProperties");
    }

    protected async Task<string> _TryCreateCustomPropertiesAsync(string parentpath)
    {
        Log.Trace("Entered _TryCreateCustomPropertiesAsync");
        try
        {
            if (parentpath == null)
            {
                throw new ArgumentNullException(nameof(parentpath));
            }

            // An empty array from the get command is treated as "node absent". Only then is the
            // node added, so an existing node is reused.
            var response = await CGate.SendDBGetArrayCommandAsync(parentpath + "/CustomProperties");

            if (!response.Any())
            {
                await _CreateCustomPropertiesAsync(parentpath);
            }
        }
        finally
        {
            Log.Trace("Exited _TryCreateCustomPropertiesAsync");
        }

        return parentpath + "/CustomProperties";
    }

    /// <summary>
    /// Looks up the entry by its name, e.g. `.../CustomProperties/CustomProperty[Name=Brand]`. If
    /// none is found it delegates to `_CreateCustomPropertyNameValueAsync`. Otherwise only `Value`
    /// is overwritten and `Name` is left as stored.
    /// </summary>
    protected async Task<string> _TrySetCustomPropertyNameValueAsync(CustomProperty customproperty, string custompropertiespath)
    {
        Log.Trace("Entered _TrySetCustomPropertyNameValueAsync");

        if (customproperty == null)
        {
            throw new ArgumentNullException(nameof(customproperty));
        }
        if (custompropertiespath == null)
        {
            throw new ArgumentNullException(nameof(custompropertiespath));
        }
        if (string.IsNullOrEmpty(customproperty?.Name))
        {
            throw new ArgumentNullException(nameof(customproperty.Name));
        }

        try
        {
            var custompath = custompropertiespath + "/CustomProperty[Name=" + customproperty.Name + "]";
            var response = await CGate.SendDBGetArrayCommandAsync(custompath);

            if (!response.Any())
            {
                return await _CreateCustomPropertyNameValueAsync(customproperty, custompropertiespath);
            }

            await CGate.SendDBSetCommandAsync(custompath + "/Value", customproperty.Value);

            return custompropertiespath;
        }
        finally
        {
            Log.Trace("Exited _TrySetCustomPropertyNameValueAsync");
        }
    }
}
