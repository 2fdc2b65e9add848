/*
 * Saves a DALI channel device edited in the property editor. Modified objects are written through
 * a C-Gate database property session in a fixed order: start, load the object path, set each key,
 * save, then dispose. Modified DALI extra params are then passed to a network or project save,
 * depending on where the device lives.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using IxneNor.CBus.Commission.Interfaces;
using IxneNor.CBus.CGate.CommandApi;
using IxneNor.CBus.Models.Dali.EcgParams;
using IxneNor.CBus.Models.Dali.ExtParams;
using IxneNor.CBus.PropertyEditor;
using IxneNor.CBus.PropertyEditor.Model;
using IxneNor.CBus.PropertyEditor.Model.Devices;

namespace IxneNor.CBus.Commission.Services
{
    public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
    {
        /// <summary>
        /// Throws on null arguments and returns false for anything that is not a DaliDevice.
        /// </summary>
        private async Task<bool> SaveDaliChannelObjectAsync(IPropertyEditorObject device, PropertyEditorSaveArgs args)
        {
            Log.Trace("Entered SaveDaliChannelObjectAsync");
            if (device is null) { throw new ArgumentNullException(nameof(device)); }
            if (args is null) { throw new ArgumentNullException(nameof(args)); }

            var dalidevice = device as DaliDevice;
            if (dalidevice is not null)
            {
                device.SerialiseModifiedAttributes(out var attribues, out var objects, out var lightingGroups, out var modifieddali);

                if (attribues is not null && attribues.Any()) { }
                if (objects is not null && objects.Any())
                {
                    // A missing network, or a device that is not a CBusDevice, falls back to 0.
                    var network = args.Network ?? 0;
                    var unitAddress = (device as CBusDevice)?.UnitAddress ?? 0;
                    // The same path is used for load and save, so the values are written back to
                    // the object that was loaded.
                    var path = $"/db/!{device.OID}";
                    IPPSession? session = null;
                    try
                    {
                        session = await CGate.StartDatabasePPSession(args.ProjectName, network, unitAddress);
                        await CGate.SendPPLoadCommand(session.SessionName, path);
                        // Each set is awaited before the next and sent in dictionary enumeration
                        // order.
                        foreach (var obj in objects) { await CGate.SendPPSetCommandAsync(session.SessionName, obj.Key, obj.Value); }
                        await CGate.SendPPSaveCommandAsync(session.SessionName, path, string.Empty);
                    }
                    finally
                    {
                        // The session is disposed only if starting it succeeded. Any exception
                        // still propagates to the caller.
                        if (session is not null) { await session.DisposeAsync(); }
                    }
                }

                // Save the DALI Xtra Params 
                if (modifieddali is not null && modifieddali.Any() && modifieddali.ContainsKey(dalidevice.LineNumber))
                {
                    // This runs only when the modified DALI map has an entry keyed by this
                    // device's line number.
                    if (dalidevice.IsNetworkDevice)
                    {
                        await SaveDaliChannelNetworkObjectAsync(dalidevice, args, modifieddali);
                    }
                    else
                    {
                        await SaveDaliChannelProjectObjectAsync(dalidevice, args, modifieddali);
                    }
                }
            }
            else
            {
                return false;
            }

            Log.Trace("Exited SaveDaliChannelObjectAsync");

            // Returns true for a DALI device even when nothing was modified.
            return true;
        }
    }
}
