/*
 * Builds DALI parameter command strings for one device: each setting is wrapped in a response
 * object from the ExtParams models and rendered with GetCommandString. The device's model name
 * picks the path. The simulator model builds the full set from the device's current values.
 * Otherwise, if DaliDevicesModifyProperty has an entry keyed by the device's internal address, the
 * edited keys decide which commands are built; if not, the full set is built from current values,
 * plus per-line commands for extended lines that have edits. A proxy model adds force-on,
 * disable-group and action-selector commands on both non-simulator paths.
 */
using System.Globalization;
using IxneNor.ZalroLor.Models.Dali.ExtParams;
using IxneNor.ZalroLor.PropertyEditor;
using IxneNor.ZalroLor.PropertyEditor.Model.Devices;
using IxneNor.ZalroLor.PropertyEditor.Model.Services;
namespace IxneNor.ZalroLor.Commission.Services;

public partial class PropertyEditorService : BaseDataService, IPropertyEditorService
{
    #region Public

    /// <summary>
    /// Save the property values of a device.
    /// </summary>
    /// <param name="device">The device object</param>
    /// <param name="modifieddali">The modified DALI properties</param>
    public async Task SaveProperty(ZalroLorDevice device, IDictionary<int, IDictionary<string, string>> modifieddali)
    {
        // The device command embeds the previous ExternalID value, not the edited one: internal
        // address "5", old value "12" and interface address "3" give <Device
        // InternalDeviceAddress="5" ExternalDeviceAddress="12@3"/>.
        string commandStr;
        // If the device is not a SysDal2Device the cast yields null, and the null-forgiving
        // operators do not prevent the NullReferenceException on the next line.
        var sysDevice = (device as SysDal2Device)!;
        var modifiedProperty = sysDevice!.HostSourceProperty!.Source as IDictionary<string, string>;

        // First with a predicate throws InvalidOperationException when the edited source has no
        // "ExternalID" key. If Source is not a string dictionary, modifiedProperty is null and
        // this line throws a NullReferenceException.
        var modifiedKey = modifiedProperty!.Keys.First(item => item == "ExternalID");
        var modifiedOldvalue = sysDevice.HostSourceProperty.OldSource[modifiedKey];
        commandStr = $"<Device InternalDeviceAddress=\"{sysDevice.AddressedDevice!.InternalAddress}\" ExternalDeviceAddress=\"{modifiedOldvalue}@{sysDevice.DeviceNetwork!.InterfaceOutAddress}\"/>";

        // A proxy model enables the force-on, disable-group and action-selector commands further
        // down. The simulator check takes precedence, and a device has one model name, so the two
        // flags never select the same branch.
        var ActionSelectors = sysDevice.Model!.Name == "MonitoredProxy(Lighting)" ? true : false;
        var isSim = sysDevice.Model!.Name == "DALISimulator" ? true : false;

        // The simulator path reads only the device's current values and ignores any edit
        // dictionaries. Error reporting is always built as Disable here, whatever
        // DaliAllowRegularError holds.
        if (isSim)
        {
            var _DaliAllowRegularError = new DaliErrorReportingModeResponse(DaliErrorReportingMode.Disable);
            var _DaliAllowRegularErrorStr = _DaliAllowRegularError.GetCommandString();
            // The comparison with true means only an explicit true adds the broken-device
            // reporting command.
            if (sysDevice.BrokenDeviceQueryResult == true)
            {
                var _DaliBrokenDeviceQueryResult = new DaliErrorReportingModeResponse(DaliErrorReportingMode.Enable);
                var _DaliBrokenDeviceQueryResultStr = _DaliBrokenDeviceQueryResult.GetCommandString();
            }

            var _DaliAllowRegularErrorInterval = new DaliErrorReportingRegularReportIntervalResponse(sysDevice.RepeatReportInterval);
            var _DaliAllowRegularErrorIntervalStr = _DaliAllowRegularErrorInterval.GetCommandString();

            var _GroupId1 = new DaliGroupResponse(sysDevice.RegularReportingSchedules0);
            var _GroupId1Str = _GroupId1.GetCommandString();

            var _GroupId2 = new DaliGroupResponse(sysDevice.RegularReportingSchedules247);
            var _GroupId2Str = _GroupId2.GetCommandString();

            var _FrontPanelUiControl = new DaliFrontPanelUiControlResponse(sysDevice.DisablePanel);
            var _FrontPanelUiControlStr = _FrontPanelUiControl.GetCommandString();

            var _BrokenDeviceDefinitionMask = new DaliBrokenDeviceDefinitionMaskResponse(sysDevice.DaliType);
            var _BrokenDeviceDefinitionMaskStr = _BrokenDeviceDefinitionMask.GetCommandString();

            // TargetApplication is cast to uint because LightingApplicationsResponse takes an
            // unsigned value.
            var _TargetApplication = new LightingApplicationsResponse((uint)sysDevice.TargetApplication);
            var _TargetApplicationStr = _TargetApplication.GetCommandString();

            // Group-level storing is built as enabled with sixteen flags, all false.
            var _GroupLevelMask = new DaliEnableGrouplevelStoreOptionsResponse(true, new List<bool> { false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false });
            var _GroupLevelMaskStr = _GroupLevelMask.GetCommandString();

            var _DeviceId = new DaliDeviceIdResponse(sysDevice.DeviceId);
            var _DeviceIdStr = _DeviceId.GetCommandString();
        }
        else
        {
            // The ?. and == true together treat a missing dictionary the same as a missing key, so
            // both fall through to the full rebuild in the else branch. Once this device's address
            // is present, the loop below walks every entry in the dictionary, not only the entry
            // for this address.
            if (sysDevice.DaliDevicesModifyProperty?.ContainsKey(sysDevice.AddressedDevice!.InternalAddress) == true)
            {
                if (sysDevice.DaliDevicesModifyProperty != null)
                {
                    foreach (var item in sysDevice.DaliDevicesModifyProperty)
                    {
                        // Each property is matched against fixed key names, and an unrecognised
                        // key builds nothing in this chain. The extended-lines block at the end of
                        // the loop body runs once per property. An entry with three properties
                        // therefore processes the extended lines three times.
                        foreach (var property in item.Value)
                        {
                            if (property.Key == "DaliAllowRegularError")
                            {
                                // bool.Parse accepts "true" or "false" in any letter case and
                                // surrounding whitespace. Any other text throws FormatException.
                                var _DaliAllowRegularError = new DaliErrorReportingModeResponse(bool.Parse(property.Value) ? DaliErrorReportingMode.Enable : DaliErrorReportingMode.Disable);
                                var _DaliAllowRegularErrorStr = _DaliAllowRegularError.GetCommandString();
                            }

                            if (property.Key == "BrokenDeviceQueryResult")
                            {
                                // The edited value is applied only while the device's current
                                // BrokenDeviceQueryResult is true. Otherwise the key is skipped.
                                if (sysDevice.BrokenDeviceQueryResult == true)
                                {
                                    var _DaliBrokenDeviceQueryResult = new DaliErrorReportingModeResponse(bool.Parse(property.Value) ? DaliErrorReportingMode.Enable : DaliErrorReportingMode.Disable);
                                    var _DaliBrokenDeviceQueryResultStr = _DaliBrokenDeviceQueryResult.GetCommandString();
                                }
                            }

                            if (property.Key == "RepeatReportInterval")
                            {
                                // uint.Parse throws FormatException on text such as "-5" and
                                // OverflowException on values above 4294967295.
                                var _DaliAllowRegularErrorInterval = new DaliErrorReportingRegularReportIntervalResponse(uint.Parse(property.Value));
                                var _DaliAllowRegularErrorIntervalStr = _DaliAllowRegularErrorInterval.GetCommandString();
                            }

                            if (property.Key == "RegularReportingSchedules0")
                            {
                                // The schedule is a comma-separated list of hex bytes in a buffer
                                // of ten. "0A,FF" fills bytes 0 and 1 with 10 and 255 and leaves
                                // the other eight at zero. More than ten tokens throws
                                // IndexOutOfRangeException.
                                byte[] byteArray = new byte[10];
                                var valuestr = property.Value;
                                var splitvaluelist = valuestr.Split(',');

                                for (int i = 0; i < splitvaluelist.Length; i++)
                                {
                                    // AllowHexSpecifier on its own accepts neither a "0x" prefix
                                    // nor spaces, so "0A, FF" fails on " FF" with FormatException.
                                    byteArray[i] = Byte.Parse(splitvaluelist[i], NumberStyles.AllowHexSpecifier);
                                }

                                var _GroupId1 = new DaliGroupResponse(byteArray);
                                var _GroupId1Str = _GroupId1.GetCommandString();
                            }

                            if (property.Key == "RegularReportingSchedules247")
                            {
                                // Same parsing as schedule 0: up to ten comma-separated hex bytes,
                                // with unused bytes left at zero.
                                byte[] byteArray = new byte[10];
                                var valuestr = property.Value;
                                var splitvaluelist = valuestr.Split(',');

                                for (int i = 0; i < splitvaluelist.Length; i++)
                                {
                                    byteArray[i] = Byte.Parse(splitvaluelist[i], NumberStyles.AllowHexSpecifier);
                                }

                                var _GroupId2 = new DaliGroupResponse(byteArray);
                                var _GroupId2Str = _GroupId2.GetCommandString();
                            }

                            if (property.Key == "DisablePanel")
                            {
                                var _FrontPanelUiControl = new DaliFrontPanelUiControlResponse(bool.Parse(property.Value));
                                var _FrontPanelUiControlStr = _FrontPanelUiControl.GetCommandString();
                            }

                            if (property.Key == "DaliType")
                            {
                                // DaliType is read as a single hex byte, so "1F" becomes 31.
                                // Values above FF throw OverflowException.
                                var _BrokenDeviceDefinitionMask = new DaliBrokenDeviceDefinitionMaskResponse(byte.Parse(property.Value, NumberStyles.AllowHexSpecifier));
                                var _BrokenDeviceDefinitionMaskStr = _BrokenDeviceDefinitionMask.GetCommandString();
                            }

                            if (property.Key == "TargetApplication")
                            {
                                // TargetApplication is parsed as a decimal uint here, while the
                                // other branches cast the device's current value.
                                var _TargetApplication = new LightingApplicationsResponse(uint.Parse(property.Value));
                                var _TargetApplicationStr = _TargetApplication.GetCommandString();
                            }

                            if (property.Key == "DeviceId")
                            {
                                // DeviceId must fit a ushort (0 to 65535); anything outside that
                                // range throws OverflowException.
                                var _DeviceId = new DaliDeviceIdResponse(ushort.Parse(property.Value));
                                var _DeviceIdStr = _DeviceId.GetCommandString();
                            }

                            // For ForceOn and DisableGroupOn, only the key's presence matters. The
                            // command is built from the device's current property, not from
                            // property.Value.
                            if (ActionSelectors && property.Key == "ForceOn")
                            {
                                var _GroupId1 = new DaliGroupResponse(sysDevice.ForceOn);
                                var _GroupId1Str = _GroupId1.GetCommandString();
                            }

                            if (ActionSelectors && property.Key == "DisableGroupOn")
                            {
                                var _GroupId2 = new DaliGroupResponse(sysDevice.DisableGroupOn);
                                var _GroupId2Str = _GroupId2.GetCommandString();
                            }

                            if (ActionSelectors && property.Key == "ActionSelector0")
                            {
                                // The device-level selector is built only when the same entry has
                                // no "ActionSelector" key. It reads sysDevice.ActionSelector0, not
                                // the edited value.
                                if (!item.Value.ContainsKey("ActionSelector"))
                                {
                                    byte[] byteArray = new byte[16];
                                    var valuestr = sysDevice.ActionSelector0;
                                    var splitvaluelist = valuestr.Split(',');

                                    for (int i = 0; i < splitvaluelist.Length; i++)
                                    {
                                        // Tokens are decimal and go into a 16-byte buffer. In the
                                        // default unchecked context, the int-to-byte cast wraps:
                                        // "300" becomes 44 and "-1" becomes 255. More than sixteen
                                        // tokens throws IndexOutOfRangeException.
                                        byteArray[i] = (byte)Int32.Parse(splitvaluelist[i]);
                                    }

                                    // false marks a device-level selector, and the second argument
                                    // picks selector index 0. Index 128 is built below.
                                    var _ActionSelector0 = new DaliActionSelectorResponse(false, 0, byteArray);
                                    var _ActionSelector0Str = _ActionSelector0.GetCommandString();
                                }
                            }

                            if (ActionSelectors && property.Key == "ActionSelector128")
                            {
                                if (!item.Value.ContainsKey("ActionSelector"))
                                {
                                    byte[] byteArray = new byte[16];
                                    var valuestr = sysDevice.ActionSelector128;
                                    var splitvaluelist = valuestr.Split(',');

                                    for (int i = 0; i < splitvaluelist.Length; i++)
                                    {
                                        // Unlike selector 0, Convert.ToUInt32 rejects negative
                                        // text with OverflowException, so "-1" fails here. Values
                                        // above 255 still wrap on the byte cast.
                                        byteArray[i] = (byte)Convert.ToUInt32(splitvaluelist[i]);
                                    }

                                    var _ActionSelector128 = new DaliActionSelectorResponse(false, 128, byteArray);
                                    var _ActionSelector128Str = _ActionSelector128.GetCommandString();
                                }
                            }

                            // This block is inside the per-property loop, so it runs for every
                            // property of every entry, whatever the key.
                            if (sysDevice.ExtendedDevicesModifyProperty != null)
                            {
                                var extendedDevices = sysDevice.ExtendedDevicesModifyProperty;

                                foreach (var line in sysDevice.ExtendedDevices)
                                {
                                    // Lines whose logical address has no entry in the extended
                                    // edit dictionary are skipped entirely.
                                    if (!extendedDevices.ContainsKey(line.LogicalAddress))
                                    {
                                        continue;
                                    }
                                    var checkpropertyDatas = extendedDevices[line.LogicalAddress];

                                    // For a proxy model, each matched line gets both selectors,
                                    // index 0 and index 128, built from the line's own
                                    // comma-separated decimal strings. The true flag marks them as
                                    // line-level.
                                    if (ActionSelectors)
                                    {
                                        // The address comes from this line's logical address. It
                                        // is parsed as an int and truncated to a byte.
                                        var keyLogicalValue = line.LogicalAddress;

                                        byte[] byteArray = new byte[16];
                                        // The explicit interface cast throws InvalidCastException
                                        // for a line that does not implement
                                        // ISysDal2DeviceLineTab.
                                        var valuestr = ((ISysDal2DeviceLineTab)line).ActionSelector0;
                                        var splitvaluelist = valuestr.Split(',');

                                        for (int i = 0; i < splitvaluelist.Length; i++)
                                        {
                                            byteArray[i] = (byte)Convert.ToUInt32(splitvaluelist[i]);
                                        }

                                        var _ActionSelector0 = new DaliActionSelectorResponse(true, (byte)Int32.Parse(keyLogicalValue), byteArray);
                                        var _ActionSelector0Str = _ActionSelector0.GetCommandString();

                                        byte[] byteArray2 = new byte[16];
                                        var valuestr2 = ((ISysDal2DeviceLineTab)line).ActionSelector128;
                                        var splitvaluelist2 = valuestr2.Split(',');

                                        for (int i = 0; i < splitvaluelist2.Length; i++)
                                        {
                                            byteArray2[i] = (byte)Convert.ToUInt32(splitvaluelist2[i]);
                                        }

                                        var _ActionSelector128 = new DaliActionSelectorResponse(true, (byte)Int32.Parse(keyLogicalValue), byteArray2);
                                        var _ActionSelector128Str = _ActionSelector128.GetCommandString();
                                    }

                                    // These four line parameters are built for every matched line,
                                    // whether or not the corresponding key was edited.
                                    var _StatusUpdatingInterval = new DaliStatusUpdatingIntervalResponse(((ISysDal2DeviceLineTab)line).StatusUpdatingInterval);
                                    var _StatusUpdatingIntervalStr = _StatusUpdatingInterval.GetCommandString();

                                    var _MissingDeviceThreshold = new DaliMissingDeviceThresholdResponse(((ISysDal2DeviceLineTab)line).MissingDeviceThreshold);
                                    var _MissingDeviceThresholdStr = _MissingDeviceThreshold.GetCommandString();

                                    var _ProxyLineGroup = new DaliExtParamProxyLineGroupResponse(((ISysDal2DeviceLineTab)line).Group);
                                    var _ProxyLineGroupStr = _ProxyLineGroup.GetCommandString();

                                    // Level is stored as text and must parse as a byte from 0 to
                                    // 255. Otherwise byte.Parse throws FormatException or
                                    // OverflowException.
                                    var _ProxyLineLevel = new DaliExtParamProxyLineLevelResponse(byte.Parse(((ISysDal2DeviceLineTab)line).Level));
                                    var _ProxyLineLevelStr = _ProxyLineLevel.GetCommandString();
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // This path runs when no edit entry exists for the device's address. It rebuilds
                // the full device set from current values. Unlike the simulator path, the error
                // reporting mode follows DaliAllowRegularError.
                var _DaliAllowRegularError = new DaliErrorReportingModeResponse(sysDevice.DaliAllowRegularError ? DaliErrorReportingMode.Enable : DaliErrorReportingMode.Disable);
                var _DaliAllowRegularErrorStr = _DaliAllowRegularError.GetCommandString();
                if (sysDevice.BrokenDeviceQueryResult == true)
                {
                    // Inside this guard BrokenDeviceQueryResult is true, so the ternary always
                    // resolves to Enable.
                    var _DaliBrokenDeviceQueryResult = new DaliErrorReportingModeResponse(sysDevice.BrokenDeviceQueryResult == true ? DaliErrorReportingMode.Enable : DaliErrorReportingMode.Disable);
                    var _DaliBrokenDeviceQueryResultStr = _DaliBrokenDeviceQueryResult.GetCommandString();
                }

                var _DaliAllowRegularErrorInterval = new DaliErrorReportingRegularReportIntervalResponse(sysDevice.RepeatReportInterval);
                var _DaliAllowRegularErrorIntervalStr = _DaliAllowRegularErrorInterval.GetCommandString();

                var _GroupId1 = new DaliGroupResponse(sysDevice.RegularReportingSchedules0);
                var _GroupId1Str = _GroupId1.GetCommandString();

                var _GroupId2 = new DaliGroupResponse(sysDevice.RegularReportingSchedules247);
                var _GroupId2Str = _GroupId2.GetCommandString();

                var _FrontPanelUiControl = new DaliFrontPanelUiControlResponse(sysDevice.DisablePanel);
                var _FrontPanelUiControlStr = _FrontPanelUiControl.GetCommandString();

                var _BrokenDeviceDefinitionMask = new DaliBrokenDeviceDefinitionMaskResponse(sysDevice.DaliType);
                var _BrokenDeviceDefinitionMaskStr = _BrokenDeviceDefinitionMask.GetCommandString();

                var _TargetApplication = new LightingApplicationsResponse((uint)sysDevice.TargetApplication);
                var _TargetApplicationStr = _TargetApplication.GetCommandString();

                // As on the simulator path, group-level storing is enabled with sixteen false
                // flags.
                var _GroupLevelMask = new DaliEnableGrouplevelStoreOptionsResponse(true, new List<bool> { false, false, false, false, false, false, false, false, false, false, false, false, false, false, false, false });
                var _GroupLevelMaskStr = _GroupLevelMask.GetCommandString();

                var _DeviceId = new DaliDeviceIdResponse(sysDevice.DeviceId);
                var _DeviceIdStr = _DeviceId.GetCommandString();

                // In this path the proxy extras are built unconditionally. The "ActionSelector"
                // key check used in the edit-driven branch does not apply.
                if (ActionSelectors)
                {
                    var _GroupId11 = new DaliGroupResponse(sysDevice.ForceOn);
                    var _GroupId11Str = _GroupId11.GetCommandString();

                    var _GroupId22 = new DaliGroupResponse(sysDevice.DisableGroupOn);
                    var _GroupId22Str = _GroupId22.GetCommandString();

                    byte[] ByteArray = new byte[16];
                    var valueStr = sysDevice.ActionSelector0;
                    var splitValueList = valueStr.Split(',');

                    // Selector 0 uses int.Parse, so "-1" is accepted and wraps to 255. Selector
                    // 128 below uses Convert.ToUInt32 and throws OverflowException on the same
                    // token. Either loop throws IndexOutOfRangeException past sixteen tokens.
                    for (var i = 0; i < splitValueList.Length; i++)
                        ByteArray[i] = (byte)int.Parse(splitValueList[i]);

                    // Device-level selectors carry false and a fixed index, 0 here and 128 below.
                    var actionSelector0 = new DaliActionSelectorResponse(false, 0, ByteArray);
                    var actionSelector0Str = actionSelector0.GetCommandString();

                    byte[] byteArray2 = new byte[16];
                    var valueStr2 = sysDevice.ActionSelector128;
                    var splitValueList2 = valueStr2.Split(',');

                    for (var i = 0; i < splitValueList2.Length; i++)
                        byteArray2[i] = (byte)Convert.ToUInt32(splitValueList2[i]);

                    var _ActionSelector128 = new DaliActionSelectorResponse(false, 128, byteArray2);
                    var _ActionSelector128Str = _ActionSelector128.GetCommandString();
                }

                if (sysDevice.ExtendedDevicesModifyProperty != null)
                {
                    var extendedDevices = sysDevice.ExtendedDevicesModifyProperty;

                    // Each line is paired only with the edited entry keyed by its logical address.
                    // Lines with no matching entry produce no commands.
                    foreach (var line in sysDevice.ExtendedDevices)
                    {
                        // Dictionary keys are unique, so the inner loop finds at most one matching
                        // entry per line.
                        foreach (var extendedDev in extendedDevices)
                        {
                            if (extendedDev.Key != line.LogicalAddress)
                            {
                                continue;
                            }
                            IDictionary<string, string> extendedProperty = extendedDev.Value;

                            // Group and Level commands are built only when the edited entry
                            // contains those keys. The status interval and missing-device
                            // threshold below are built for every matched line.
                            if (extendedProperty.ContainsKey("Group"))
                            {
                                var _ProxyLineGroup = new DaliExtParamProxyLineGroupResponse(((ISysDal2DeviceLineTab)line).Group);
                                var _ProxyLineGroupStr = _ProxyLineGroup.GetCommandString();
                            }

                            if (extendedProperty.ContainsKey("Level"))
                            {
                                // As in the other branch, Level must parse as a byte from 0 to
                                // 255.
                                var _ProxyLineLevel = new DaliExtParamProxyLineLevelResponse(byte.Parse(((ISysDal2DeviceLineTab)line).Level));
                                var _ProxyLineLevelStr = _ProxyLineLevel.GetCommandString();
                            }

                            if (ActionSelectors)
                            {
                                // As in the other branch, every line uses its own logical
                                // address.
                                var keyLogicalValue = line.LogicalAddress;

                                byte[] byteArray = new byte[16];
                                var valuestr = ((ISysDal2DeviceLineTab)line).ActionSelector0;
                                var splitvaluelist = valuestr.Split(',');

                                for (int i = 0; i < splitvaluelist.Length; i++)
                                {
                                    byteArray[i] = (byte)Convert.ToUInt32(splitvaluelist[i]);
                                }

                                // A LogicalAddress of "12" gives address byte 12. Non-numeric text
                                // throws FormatException, and text outside the int range throws
                                // OverflowException.
                                var _ActionSelector0 = new DaliActionSelectorResponse(true, (byte)int.Parse(keyLogicalValue), byteArray);
                                var _ActionSelector0Str = _ActionSelector0.GetCommandString();

                                byte[] byteArray2 = new byte[16];
                                var valuestr2 = ((ISysDal2DeviceLineTab)line).ActionSelector128;
                                var splitvaluelist2 = valuestr2.Split(',');

                                for (int i = 0; i < splitvaluelist2.Length; i++)
                                {
                                    byteArray2[i] = (byte)Convert.ToUInt32(splitvaluelist2[i]);
                                }

                                var _ActionSelector128 = new DaliActionSelectorResponse(true, (byte)int.Parse(keyLogicalValue), byteArray2);
                                var _ActionSelector128Str = _ActionSelector128.GetCommandString();
                            }

                            // These two are built for every matched line, after any Group, Level
                            // or selector commands.
                            var _StatusUpdatingInterval = new DaliStatusUpdatingIntervalResponse(((ISysDal2DeviceLineTab)line).StatusUpdatingInterval);
                            var _StatusUpdatingIntervalStr = _StatusUpdatingInterval.GetCommandString();

                            var _MissingDeviceThreshold = new DaliMissingDeviceThresholdResponse(((ISysDal2DeviceLineTab)line).MissingDeviceThreshold);
                            var _MissingDeviceThresholdStr = _MissingDeviceThreshold.GetCommandString();
                        }
                    }
                }
            }
        }

        // Nothing before this await suspends, so the method runs to completion on the caller's
        // thread. Because the method is async, any parse or cast exception raised above is stored
        // in the returned Task instead of being thrown at the call site.
        await Task.CompletedTask;
    }
    #endregion
}
