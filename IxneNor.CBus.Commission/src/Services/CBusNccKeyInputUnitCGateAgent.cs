/*
 * Turns a key input unit's stored parameter attributes into network objects and seeds that unit's
 * default properties in the C-Gate database. TryCreateApplicationsAndGroupsAsync resolves the
 * services, reads the unit's application list, and creates any missing applications. It then runs
 * one collector per feature: widgets, indicators, corridor linking, error reporting, measurement,
 * scenes and sequences. Each collector returns a map from application address to the groups, with
 * their levels, that do not yet exist, and the maps are merged before groups and levels are
 * created. Every private helper uses the service fields, so that method must run before any of
 * them. CreateExtraPropertiesIfRequired separately writes custom properties and default PP values
 * and then saves the project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Splat;
using IxneNor.CBus.Core;
using IxneNor.CBus.Models;
using IxneNor.CBus.PropertyEditor.Model.Devices;
using IxneNor.CBus.Services;
using IxneNor.CBus.Services.Interfaces;
using DeviceConstants = IxneNor.CBus.PropertyEditor.Model.Devices.DeviceConstants;
using Networks = IxneNor.CBus.Language.Networks;

namespace IxneNor.CBus.Commission.Services
{
    /// <summary>
    /// Commissioning agent for the key input unit: it extends the DIN-rail output agent's attribute
    /// list and replaces its group discovery with one that decodes the key input unit's widget,
    /// scene, sequence and alarm settings.
    /// </summary>
    public class CBusNccKeyInputUnitCGateAgent : OldDinRailOutputGroupAgent, ICustomPropertiesSupportAgent
    {
        /// <summary>
        /// Network model service used for every lookup and creation call; null until
        /// TryCreateApplicationsAndGroupsAsync resolves it from the Splat locator.
        /// </summary>
        private INetworkService networkservice;
        /// <summary>
        /// Source of the unit's PP attribute values, read as a name-to-string dictionary by every
        /// collector; set in TryCreateApplicationsAndGroupsAsync.
        /// </summary>
        private IDeploymentQueueService deploymentqueueservice;
        /// <summary>
        /// Resolved together with the other services in TryCreateApplicationsAndGroupsAsync; no
        /// code in this class reads it afterwards.
        /// </summary>
        private ISchedulerService schedulerservice;
        /// <summary>
        /// Used only to show an error dialog when application creation fails; resolved in
        /// TryCreateApplicationsAndGroupsAsync.
        /// </summary>
        private IDialogService dialogService;

        #region override methods
        /// <summary>
        /// Note this is a temporary fix 
        /// otherwise Application2 will generate a false checksum after commissioning
        /// </summary>
        /// <returns>The list of attributes.</returns>
        protected override List<string> GetValidAttributes()
        {
            // Starts from the base agent's attribute list and edits it, so anything the base
            // returns stays unless removed here.
            List<string> attrs = base.GetValidAttributes();
            attrs.Remove("Application2");

            // Appends every scalar setting of the key input unit; AddRange does not check for
            // duplicates, so a key that the base list already holds would appear twice in the
            // result.
            attrs.AddRange(new List<string>
            {
                CBusConstants.PROPERTY_KEY_DEVICE_ID,
                CBusConstants.PROPERTY_KEY_STATUS_REQUEST_INTERVAL,

                CBusConstants.PROPERTY_KEY_ERROR_REPORTING_ENABLE_LEVEL,
                CBusConstants.PROPERTY_KEY_ERROR_REPORTING_ENABLE_GROUP,
                CBusConstants.PROPERTY_KEY_ERROR_REPORTING_TRIGGERGROUP,
                CBusConstants.PROPERTY_KEY_ERROR_REPORTING_RESEND_ACTIONSELECTOR,
                CBusConstants.PROPERTY_KEY_ERROR_REPORTING_ACKNOWLEDGEALL_ACTIONSELECTOR,

                CBusConstants.PROPERTY_KEY_ERROR_REPORTING_REGULAR_REPORT_INTERVAL,
                CBusConstants.PROPERTY_KEY_ERROR_REPORTING_NETWORK_PATH_ADDRESS,
                CBusConstants.PROPERTY_KEY_MEASUREMENT_REQUEST_GROUP,

                CBusConstants.PROPERTY_KEY_CBUS_POWER_WARNING_SET_THRESHOLD,
                CBusConstants.PROPERTY_KEY_CBUS_POWER_WARNING_CLEAR_THRESHOLD,
                CBusConstants.PROPERTY_KEY_CBUS_POWER_CRITICAL_SET_THRESHOLD,
                CBusConstants.PROPERTY_KEY_CBUS_POWER_CRITICAL_CLEAR_THRESHOLD,

                CBusConstants.PROPERTY_KEY_FEATURES_ENABLE_HIGH_TEMPERATURE_ALARM,
                CBusConstants.PROPERTY_KEY_FEATURES_ENABLE_HIGH_HUMIDITY_ALARM,
                CBusConstants.PROPERTY_KEY_FEATURES_ENABLE_LOW_TEMPERATURE_ALARM,
                CBusConstants.PROPERTY_KEY_FEATURES_ENABLE_LOW_HUMIDITY_ALARM,
                CBusConstants.PROPERTY_KEY_FEATURES_ENABLE_NIGHTLIGHT,
                CBusConstants.PROPERTY_KEY_FEATURES_ENABLE_IGNORE_FIRST_KEYPRESS,
                CBusConstants.PROPERTY_KEY_FEATURES_ENABLE_LINKED_WIDGET,

                CBusConstants.PROPERTY_KEY_IDLE_TIMEOUT,
                CBusConstants.PROPERTY_KEY_UNIT_OVER_TEMPERATURE_THRESHOLD_SET,
                CBusConstants.PROPERTY_KEY_UNIT_OVER_TEMPERATURE_THRESHOLD_CLEAR,

                CBusConstants.PROPERTY_KEY_APPLICATION_SELECTOR_FOR_INDICATOR_CONTROL_GROUPS,
                CBusConstants.PROPERTY_KEY_APPLICATION_SELECTOR_FOR_CORRIDOR_LINKING_GROUPS,
                CBusConstants.PROPERTY_KEY_APPLICATION_SELECTOR_FOR_SENSOR_ALARM_GROUPS,

                CBusConstants.PROPERTY_KEY_WIDGET_RESTORE_LEVELS_ARRAY,

                CBusConstants.PROPERTY_KEY_PROFILE_ENABLE_GROUP_RESTORE_LEVEL,
                CBusConstants.PROPERTY_KEY_NIGHTLINGT_COLOUR,

                CBusConstants.PROPERTY_KEY_PROFILE_ENABLE_GROUP,

                CBusConstants.PROPERTY_KEY_WIDGET_TYPE_ARRAY,

                CBusConstants.PROPERTY_KEY_INDICATOR_ON_COLOUR_ARRAY,
                CBusConstants.PROPERTY_KEY_INDICATOR_OFF_COLOUR_ARRAY,

                CBusConstants.PROPERTY_KEY_USER_COLOUR_SEXTANT,
                CBusConstants.PROPERTY_KEY_USER_COLOUR_ANGLE,
                CBusConstants.PROPERTY_KEY_USER_COLOUR_SATURATION,

                CBusConstants.PROPERTY_KEY_INDICATOR_IDLE_BRIGHTNESS_GROUP,
                CBusConstants.PROPERTY_KEY_INDICATOR_ACTIVE_BRIGHTNESS,
                CBusConstants.PROPERTY_KEY_INDICATOR_IDLE_BRIGHTNESS,
                CBusConstants.PROPERTY_KEY_INDICATOR_ACTIVE_BRIGHTNESS_GROUP,

                CBusConstants.PROPERTY_KEY_NIGHTLIGHT_COLOUR_GROUP,
                CBusConstants.PROPERTY_KEY_DYNAMIC_INDICATOR_COLOUR_GROUP,

                CBusConstants.PROPERTY_KEY_CORRIDOR_LINKING_OFFICE_GROUP,
                CBusConstants.PROPERTY_KEY_CORRIDOR_LINKING_CORRIDOR_GROUP,
                CBusConstants.PROPERTY_KEY_CORRIDOR_LINKING_CORRIDOR_TIMER,
                CBusConstants.PROPERTY_KEY_CORRIDOR_LINKING_LINK_GROUP,

                CBusConstants.PROPERTY_KEY_HIGH_TEMP_ALARM_ENABLE_RESTORE_LEVEL,
                CBusConstants.PROPERTY_KEY_LOW_TEMP_ALARM_ENABLE_RESTORE_LEVEL,
                CBusConstants.PROPERTY_KEY_HIGH_TEMP_ALARM_ENABLE_GROUP,
                CBusConstants.PROPERTY_KEY_LOW_TEMP_ALARM_ENABLE_GROUP,
                CBusConstants.PROPERTY_KEY_HIGH_TEMP_ALARM_GROUP,
                CBusConstants.PROPERTY_KEY_HIGH_TEMP_ALARM_SET_THRESHOLD,
                CBusConstants.PROPERTY_KEY_HIGH_TEMP_ALARM_CLEAR_THRESHOLD,
                CBusConstants.PROPERTY_KEY_LOW_TEMP_ALARM_GROUP,
                CBusConstants.PROPERTY_KEY_LOW_TEMP_ALARM_SET_THRESHOLD,
                CBusConstants.PROPERTY_KEY_LOW_TEMP_ALARM_CLEAR_THRESHOLD,
                CBusConstants.PROPERTY_KEY_TEMPERATURE_BROADCAST_INTERVAL,
                CBusConstants.PROPERTY_KEY_TEMPERATURE_BROADCAST_ONCHANGE_THRESHOLD,
                CBusConstants.PROPERTY_KEY_TEMPERATURE_OFFSET,
                CBusConstants.PROPERTY_KEY_TEMPERATURE_STABILISATION_DELAY,

                CBusConstants.PROPERTY_KEY_HIGH_HUMIDITY_ALARM_ENABLE_RESTORE_LEVEL,
                CBusConstants.PROPERTY_KEY_LOW_HUMIDITY_ALARM_ENABLE_RESTORE_LEVEL,
                CBusConstants.PROPERTY_KEY_HIGH_HUMIDITY_ALARM_ENABLE_GROUP,
                CBusConstants.PROPERTY_KEY_LOW_HUMIDITY_ALARM_ENABLE_GROUP,
                CBusConstants.PROPERTY_KEY_HIGH_HUMIDITY_ALARM_GROUP,
                CBusConstants.PROPERTY_KEY_HIGH_HUMIDITY_ALARM_SET_THRESHOLD,
                CBusConstants.PROPERTY_KEY_HIGH_HUMIDITY_ALARM_CLEAR_THRESHOLD,
                CBusConstants.PROPERTY_KEY_LOW_HUMIDITY_ALARM_GROUP,
                CBusConstants.PROPERTY_KEY_LOW_HUMIDITY_ALARM_SET_THRESHOLD,
                CBusConstants.PROPERTY_KEY_LOW_HUMIDITY_ALARM_CLEAR_THRESHOLD,
                CBusConstants.PROPERTY_KEY_HUMIDITY_BROADCAST_INTERVAL,
                CBusConstants.PROPERTY_KEY_HUMIDITY_BROADCAST_ONCHANGE_THRESHOLD,

                CBusConstants.PROPERTY_KEY_NUMBER_OF_SCENES,
                CBusConstants.PROPERTY_KEY_SCENE_OFFSETS,
                CBusConstants.PROPERTY_KEY_SCENE_BUCKET,
                CBusConstants.PROPERTY_KEY_NUMBER_OF_SEQUENCES,
                CBusConstants.PROPERTY_KEY_SEQUENCE_OFFSETS,
                CBusConstants.PROPERTY_KEY_SEQUENCE_BUCKET,
            });
            // Literal format rather than a constant, producing ProfileUsedMaskProfile0 to
            // ProfileUsedMaskProfile3 for the four profiles.
            attrs.AddRange(Enumerable.Range(0, 4)
                                          .Select(i => string.Format("ProfileUsedMaskProfile{0}", i)));

            // One bucket key per widget, indices 0 to 15, matching the 16 widgets that
            // GetKeyAndWidgetLinkedGroupsAsync walks.
            attrs.AddRange(Enumerable.Range(0, 16)
                                     .Select(i => string.Format(CBusConstants.PROPERTY_KEY_WIDGET_PROPERTIES_SPECIFIC_PROPERTY_STRUCT_BUCKET, i)));

            // Four key-to-widget bitmask keys, one per profile, built from a format constant with
            // the profile number as argument 0.
            attrs.AddRange(Enumerable.Range(0, 4)
                                     .Select(i => string.Format(CBusConstants.PROPERTY_KEY_KEY_TO_WIDGET_ASSIGNMENT_BITMASK_ARRAY_PROFILE, i)));

            // Four indicator assignment keys, one per profile, formatted the same way.
            attrs.AddRange(Enumerable.Range(0, 4)
                                     .Select(i => string.Format(CBusConstants.PROPERTY_KEY_INDICATOR_ASSIGNMENT_PROFILE, i)));
            
            // Four custom key function keys, indices 0 to 3.
            attrs.AddRange(Enumerable.Range(0, 4)
                                     .Select(i => string.Format(CBusConstants.PROPERTY_KEY_CUSTOM_KEY_FUNCTION, i)));

            // Eight sequence label keys, indices 0 to 7.
            attrs.AddRange(Enumerable.Range(0, 8).Select(i => string.Format(CBusConstants.PROPERTY_KEY_SEQUENCE_STRINGS_LABEL, i)));


            // The caller receives the edited base list itself, with the additions appended after
            // the base entries.
            return attrs;
        }


        /// <summary>
        /// Try to create applications and groups on output unit, triggergroup, 
        /// enablegroup and other group etc.
        /// </summary>
        /// <param name="projectname">Project name.</param>
        /// <param name="networkaddress">Parent network address.</param>
        /// <param name="deviceaddress">Device unit address.</param>
        public override async Task<IEnumerable<int>> TryCreateApplicationsAndGroupsAsync(string projectname,
                                                                                          int networkaddress,
                                                                                          int deviceaddress)
        {
            // Paired with the exit log in the finally block, so the exit line is written whether
            // the method returns or throws.
            Log.Info("Entered TryCreateApplicationsAndGroupsAsync");
            try
            {
                // All four services are stored in fields because the private collectors and
                // TryCreateApplications read them rather than receiving them as parameters; any of
                // them stays null if the locator has no registration.
                networkservice = Locator.Current.GetService<INetworkService>();
                deploymentqueueservice = Locator.Current.GetService<IDeploymentQueueService>();
                schedulerservice = Locator.Current.GetService<ISchedulerService>();
                dialogService = Locator.Current.GetService<IDialogService>();

                // Maps an application address to the groups to create under it; every collector
                // returns this same shape so the results can be merged with AddOrUpdateGroups.
                Dictionary<int, List<Group>> appgroupdict = new Dictionary<int, List<Group>>();

                // Read first because the widget, indicator, corridor, measurement, scene and
                // sequence data refer to applications by position in this list; for example index
                // 1 in a list of 0x38 and 0xCA selects 0xCA.
                IEnumerable<int> applications = await GetApplicationsAsync(projectname, networkaddress, deviceaddress);
                // Applications are created before any group so that the groups created below have
                // a parent application in the network model.
                await TryCreateApplications(networkaddress, applications);

                // The widget collector's result becomes the base map; the other collectors are
                // merged into it one by one.
                appgroupdict = await GetKeyAndWidgetLinkedGroupsAsync(projectname, networkaddress, deviceaddress, applications);

                var indicatorgroups = await GetIndicatorLinkedGroups(projectname, networkaddress, deviceaddress, applications);

                // Merging keeps one Group per address under each application: when a later
                // collector yields the same address, only its levels are copied onto the instance
                // already in the map.
                AddOrUpdateGroups(appgroupdict, indicatorgroups);

                var corridorgroups = await GetCorridorLinkedGroups(projectname, networkaddress, deviceaddress, applications);

                AddOrUpdateGroups(appgroupdict, corridorgroups);

                // Takes no application list because error reporting groups sit under the fixed
                // trigger and enable application addresses.
                var errorgroups = await GetErrorLinkedGroups(projectname, networkaddress, deviceaddress);

                AddOrUpdateGroups(appgroupdict, errorgroups);

                var measurementgroups = await GetMeasurementLinkedGroups(projectname, networkaddress, deviceaddress, applications);

                AddOrUpdateGroups(appgroupdict, measurementgroups);

                var scenegroups = await GetSceneLinkedGroups(projectname, networkaddress, deviceaddress, applications);

                AddOrUpdateGroups(appgroupdict, scenegroups);

                var sequencegroups = await GetSequenceLinkedGroups(projectname, networkaddress, deviceaddress, applications);

                AddOrUpdateGroups(appgroupdict, sequencegroups);

                if (appgroupdict.Count > 0)
                {
                    foreach (var keyvalue in appgroupdict)
                    {
                        // One bulk call per application address with all of that application's
                        // groups.
                        await networkservice.CreateMultipleGroupsAsync(networkaddress, keyvalue.Key, keyvalue.Value);

                        // Levels are created only after their group's bulk call, since each level
                        // is addressed by application, group and level address.
                        foreach (var item in keyvalue.Value)
                        {
                            // Groups collected without levels skip the level call entirely.
                            if (item.ObservableLevelsCache.Items.Any())
                            {
                                await networkservice.CreateMultipleLevelsAsync(networkaddress,
                                                                               keyvalue.Key,
                                                                               item.Address,
                                                                               item.ObservableLevelsCache.Items);
                            }
                        }
                    }
                }

                // Returns the application addresses as parsed from the unit, in their stored order
                // and including any 255 entries, not the groups that were created.
                return applications;
            }
            catch (Exception e)
            {
                // Logs and rethrows with a bare throw so the original stack trace reaches the
                // caller.
                Log.Error(e);
                throw;
            }
            finally
            {
                Log.Info("Exit TryCreateApplicationsAndGroupsAsync");
            }
        }

        /// <summary>
        /// Reads the widget type array, the 16 widget buckets and the profile enable group, then
        /// decodes each widget according to its type into groups and levels. A widget bucket must
        /// hold exactly 14 values to be used; anything else skips that widget. Groups and levels
        /// already present in the network model are not returned.
        /// </summary>
        private async Task<Dictionary<int, List<Group>>> GetKeyAndWidgetLinkedGroupsAsync(string projectname, int networkaddress, int deviceaddress, IEnumerable<int> applications)
        {
            Dictionary<int, List<Group>> groups = new Dictionary<int, List<Group>>();

            List<string> ppattrnames = new List<string>();
            // The type array is read together with the buckets so that each widget's layout can be
            // chosen by its type.
            ppattrnames.Add(CBusConstants.PROPERTY_KEY_WIDGET_TYPE_ARRAY);

            for (int i = 0; i < 16; i++)
            {
                ppattrnames.Add(string.Format(CBusConstants.PROPERTY_KEY_WIDGET_PROPERTIES_SPECIFIC_PROPERTY_STRUCT_BUCKET, i));
            }

            ppattrnames.Add(CBusConstants.PROPERTY_KEY_PROFILE_ENABLE_GROUP);

            // One read returns every requested attribute; keys the unit does not have are absent
            // from the dictionary rather than present with empty values.
            var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname,
                                                                                 networkaddress,
                                                                                 deviceaddress,
                                                                                 ppattrnames);

            // A null or empty reply leaves the map empty, so the caller merges nothing from
            // widgets.
            if (ppattr != null && ppattr.Any())
            {
                if (ppattr.ContainsKey(CBusConstants.PROPERTY_KEY_PROFILE_ENABLE_GROUP))
                {
                    // The profile enable group lives under the enable-group application regardless
                    // of the unit's application list.
                    int profileEnableGroupAddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_PROFILE_ENABLE_GROUP], 16);

                    // Returns null when the group already exists, and AddOrUpdateGroups ignores
                    // null, so an existing group is never queued again.
                    var profileEnableGroup = TryGetGroupIfNotExist(networkaddress,
                                                                   CBusConstants.GROUP_ENABLE_GROUP_APP_ADDRESS,
                                                                   profileEnableGroupAddress);

                    AddOrUpdateGroups(groups, CBusConstants.GROUP_ENABLE_GROUP_APP_ADDRESS, profileEnableGroup);
                }

                // Indexed below for widgets 0 to 15 without a length check, so the type array must
                // hold at least 16 entries and its key must be present, or the indexer throws and
                // the caller's catch logs and rethrows.
                var widgetTypes = DataHelper.ConvertHexaIntArrayToIntArray(ppattr[CBusConstants.PROPERTY_KEY_WIDGET_TYPE_ARRAY]);

                for (int widgetIndex = 0; widgetIndex < 16; widgetIndex++)
                {
                    // Placeholder only; TryParseFromInt overwrites it, and a widget whose value
                    // does not parse matches no case and is skipped.
                    NccKeyInputWidgetType widgetType = (NccKeyInputWidgetType)255;

                    if (NccKeyInputWidgetTypeHelper.TryParseFromInt(widgetTypes[widgetIndex], out widgetType))
                    {
                        // 255 stands for no application and -1 for no byte position; the cases
                        // below overwrite whichever they use.
                        int widgetPosGroupAppAddr = 255;
                        int widgetPosGroupAddr = -1;
                        int widgetPosLevelAddr = -1;
                        Group group = null;
                        Level level = null;

                        switch (widgetType)
                        {
                            // Scene
                            // Sequence
                            case NccKeyInputWidgetType.Scene:
                            // Scene and sequence widgets share a layout: bucket byte 0 holds the
                            // group address and the low two bits of byte 8 select the application,
                            // so byte 8 equal to 0x05 gives 0x05 & 0x3 = 1, the second listed
                            // application.
                            case NccKeyInputWidgetType.Sequence:
                                widgetPosGroupAddr = 0;
                                widgetPosLevelAddr = 8;

                                if (GetApplicationAddressFromBucketArray(ppattr, widgetIndex, widgetPosLevelAddr,
                                                                         applications, out widgetPosGroupAppAddr))
                                {
                                    // The lookup succeeds whenever the index is within the list,
                                    // and the listed value itself may be 255, which means the
                                    // application slot is unused.
                                    if (widgetPosGroupAppAddr != 255 &&
                                        GetGroupFromBucketArray(networkaddress, ppattr,
                                                                     widgetIndex, widgetPosGroupAddr, widgetPosGroupAppAddr, out group))
                                    {
                                        AddOrUpdateGroups(groups, widgetPosGroupAppAddr, group);
                                    }
                                }

                                break;
                            // Dimmer widgets keep the group in byte 0 and the application index in
                            // byte 2; no level is collected for them.
                            case NccKeyInputWidgetType.Dimmer:
                                widgetPosGroupAddr = 0;
                                widgetPosLevelAddr = 2;

                                if (GetApplicationAddressFromBucketArray(ppattr, widgetIndex, widgetPosLevelAddr,
                                                                         applications, out widgetPosGroupAppAddr))
                                {
                                    if (widgetPosGroupAppAddr != 255 &&
                                        GetGroupFromBucketArray(networkaddress, ppattr, widgetIndex, widgetPosGroupAddr, widgetPosGroupAppAddr, out group))
                                    {
                                        AddOrUpdateGroups(groups, widgetPosGroupAppAddr, group);
                                    }
                                }

                                break;
                            // On/off widgets carry no application index: their byte 0 group always
                            // belongs to the enable-group application.
                            case NccKeyInputWidgetType.OnOff:
                                widgetPosGroupAddr = 0;
                                widgetPosGroupAppAddr = CBusConstants.GROUP_ENABLE_GROUP_APP_ADDRESS;
                                if (widgetPosGroupAppAddr != 255 &&
                                    GetGroupFromBucketArray(networkaddress, ppattr,
                                                                 widgetIndex, widgetPosGroupAddr, widgetPosGroupAppAddr, out group))
                                {
                                    AddOrUpdateGroups(groups, widgetPosGroupAppAddr, group);
                                }
                                break;
                            // Colour
                            case NccKeyInputWidgetType.Colour:
                                widgetPosGroupAddr = 0;

                                widgetPosLevelAddr = 3;

                                if (GetApplicationAddressFromBucketArray(ppattr, widgetIndex, widgetPosLevelAddr,
                                                                         applications, out widgetPosGroupAppAddr))
                                {
                                    if (widgetPosGroupAppAddr != 255 &&
                                        GetGroupFromBucketArray(networkaddress, ppattr, widgetIndex, widgetPosGroupAddr, widgetPosGroupAppAddr, out group))
                                    {
                                        AddOrUpdateGroups(groups, widgetPosGroupAppAddr, group);
                                    }
                                }


                                // Second pass for the same widget: the bucket positions and the
                                // application are switched to the trigger group before reading.
                                widgetPosGroupAddr = 1;
                                widgetPosLevelAddr = 2;
                                widgetPosGroupAppAddr = CBusConstants.GROUP_TRIGGER_GROUP_APP_ADDRESS;

                                // True only when a new group was built, so an existing trigger
                                // group collects nothing for this widget.
                                if (GetGroupFromBucketArray(networkaddress, ppattr, widgetIndex, widgetPosGroupAddr, widgetPosGroupAppAddr, out group))
                                {
                                    if (group == null)
                                    {
                                        // Moves on to the next widget; a true result already
                                        // implies a non-null group, so this only guards that
                                        // invariant.
                                        continue;
                                    }

                                    // Yields a level only when the network model has no level at
                                    // this address under the group, so an existing action selector
                                    // is not recreated.
                                    if (GetLevelFromBucketArray(networkaddress, ppattr, widgetIndex, widgetPosLevelAddr, widgetPosGroupAppAddr, group.Address, out level))
                                    {
                                        if (level != null)
                                        {
                                            group.AddLevel(level);
                                        }
                                    }
                                    // The level has already been attached to the new group, so it
                                    // travels with the group into the map.
                                    AddOrUpdateGroups(groups, widgetPosGroupAppAddr, group);
                                    level = null;
                                }

                                break;
                            // Linked Action
                            case NccKeyInputWidgetType.Linked:
                                // Linked widgets are decoded inline rather than through the bucket
                                // helpers because the action bits decide the application.
                                var bufferKey = string.Format(CBusConstants.PROPERTY_KEY_WIDGET_PROPERTIES_SPECIFIC_PROPERTY_STRUCT_BUCKET, widgetIndex);
                                if (ppattr.ContainsKey(bufferKey))
                                {
                                    var buffer = DataHelper.ConvertHexaIntArrayToIntArray(ppattr[bufferKey]);
                                    // Exactly 14 values are required; any other length skips the
                                    // widget silently.
                                    if (buffer.Length == 14)
                                    {
                                        // Byte 8 packs two fields: bits 0 to 1 give the
                                        // application index and bits 2 to 4 the action. For 0x0D,
                                        // index = 0x0D & 0x3 = 1 and action = (0x0D & 0x1C) >> 2 =
                                        // 3.
                                        int index = buffer[8] & 0x3;
                                        int action = (buffer[8] & 0x1C) >> 2;

                                        int groupAddress = 255;
                                        // A value outside 0 to 255 leaves 255, which later makes
                                        // AddOrUpdateGroups drop the group.
                                        if (buffer[0] >= 0x00 && buffer[0] <= 0xff)
                                        {
                                            groupAddress = buffer[0];
                                        }

                                        // An out-of-range level byte falls back to level address 0
                                        // rather than to a no-level marker.
                                        int levelAddress = 0;
                                        if (buffer[1] >= 0x00 && buffer[1] <= 0xff)
                                        {
                                            levelAddress = buffer[1];
                                        }

                                        int appAddress = 255;
                                        // Trigger and enable actions pin the group to their fixed
                                        // applications; every other action uses the unit's
                                        // application at the decoded index.
                                        switch ((NccKeyInputLinkedActionType)action)
                                        {
                                            case NccKeyInputLinkedActionType.TriggerEvent:
                                                appAddress = CBusConstants.GROUP_TRIGGER_GROUP_APP_ADDRESS;
                                                break;
                                            case NccKeyInputLinkedActionType.EnableEvent:
                                                appAddress = CBusConstants.GROUP_ENABLE_GROUP_APP_ADDRESS;
                                                break;
                                            default:
                                                // An index beyond the list keeps 255, so the group
                                                // is built but dropped when added to the map.
                                                if (applications.Any() && applications.Count() > index)
                                                {
                                                    appAddress = applications.ElementAt(index);
                                                }
                                                break;
                                        }

                                        // Null means the group already exists in the network
                                        // model; continue then skips the widget, so nothing from
                                        // it is collected, including its level.
                                        group = TryGetGroupIfNotExist(networkaddress, appAddress, groupAddress);
                                        if (group == null)
                                        {
                                            continue;
                                        }

                                        // Built only when the level does not exist under this
                                        // group; otherwise null and the group is queued without a
                                        // level.
                                        level = TryGetLevelIfNotExist(networkaddress, appAddress, groupAddress, levelAddress);

                                        if (level != null)
                                        {
                                            group.AddLevel(level);
                                        }

                                        AddOrUpdateGroups(groups, appAddress, group);
                                        level = null;
                                    }
                                }
                                else
                                {
                                    // A widget with no bucket in the reply contributes nothing.
                                    continue;
                                }

                                break;
                        }
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Collects the active brightness, idle brightness and night light colour groups, all under
        /// one application chosen by an index into the unit's application list. An index beyond the
        /// list or an application of 0xff returns an empty map.
        /// </summary>
        private async Task<Dictionary<int, List<Group>>> GetIndicatorLinkedGroups(string projectname,
                                                                                        int networkaddress,
                                                                                        int deviceaddress,
                                                                                        IEnumerable<int> applications)
        {
            Dictionary<int, List<Group>> groups = new Dictionary<int, List<Group>>();

            List<string> ppattrnames = new List<string>
            {
                CBusConstants.PROPERTY_KEY_CONTROL_GROUP_OPTIONS_APPLICATION_INDEX_FOR_INDICATOR_CONTROL_GROUPS,
                CBusConstants.PROPERTY_KEY_INDICATOR_ACTIVE_BRIGHTNESS_GROUP,
                CBusConstants.PROPERTY_KEY_INDICATOR_IDLE_BRIGHTNESS_GROUP,
                CBusConstants.PROPERTY_KEY_NIGHTLIGHT_COLOUR_GROUP
            };

            var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname,
                                                                                 networkaddress,
                                                                                 deviceaddress,
                                                                                 ppattrnames);
            int appaddress = 0xff;
            if (ppattr != null && ppattr.Any())
            {
                // The indexer needs this key in the reply; when the reply is non-empty but lacks
                // it, KeyNotFoundException propagates to the caller.
                int appIndex = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_CONTROL_GROUP_OPTIONS_APPLICATION_INDEX_FOR_INDICATOR_CONTROL_GROUPS], 16);

                // Guards ElementAt against an index past the end of the list; with no applications
                // nothing is collected.
                if (applications.Any() && applications.Count() > appIndex)
                {
                    appaddress = applications.ElementAt(appIndex);

                    // 0xff in the application list marks an unused slot, so no indicator groups
                    // are collected.
                    if (appaddress == 0xff)
                        return groups;

                    // Each of the three groups is added only if missing from the network; two
                    // settings sharing one address yield a single entry, because AddOrUpdateGroups
                    // keys on group address.
                    int groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_INDICATOR_ACTIVE_BRIGHTNESS_GROUP], 16);
                    var group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                    AddOrUpdateGroups(groups, appaddress, group);

                    groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_INDICATOR_IDLE_BRIGHTNESS_GROUP], 16);
                    group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                    AddOrUpdateGroups(groups, appaddress, group);

                    groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_NIGHTLIGHT_COLOUR_GROUP], 16);
                    group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                    AddOrUpdateGroups(groups, appaddress, group);
                }
            }

            return groups;
        }

        /// <summary>
        /// Same pattern as the indicator collector for the corridor linking link, corridor and
        /// office groups: one application chosen by index, each missing group queued once.
        /// </summary>
        private async Task<Dictionary<int, List<Group>>> GetCorridorLinkedGroups(string projectname, int networkaddress, int deviceaddress, IEnumerable<int> applications)
        {
            Dictionary<int, List<Group>> groups = new Dictionary<int, List<Group>>();

            List<string> ppattrnames = new List<string>
            {
                CBusConstants.PROPERTY_KEY_CONTROL_GROUP_OPTIONS_APPLICATION_INDEX_FOR_CORRIDOR_LINKING_GROUPS,
                CBusConstants.PROPERTY_KEY_CORRIDOR_LINKING_LINK_GROUP,
                CBusConstants.PROPERTY_KEY_CORRIDOR_LINKING_CORRIDOR_GROUP,
                CBusConstants.PROPERTY_KEY_CORRIDOR_LINKING_OFFICE_GROUP
            };

            var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname,
                                                                                 networkaddress,
                                                                                 deviceaddress,
                                                                                 ppattrnames);
            int appaddress = 0xff;
            if (ppattr != null && ppattr.Any())
            {
                // The corridor groups use their own application selector, so they may sit under a
                // different application from the indicator groups.
                int appIndex = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_CONTROL_GROUP_OPTIONS_APPLICATION_INDEX_FOR_CORRIDOR_LINKING_GROUPS], 16);

                if (applications.Any() && applications.Count() > appIndex)
                {
                    appaddress = applications.ElementAt(appIndex);

                    // An unused application slot ends the collector with an empty map.
                    if (appaddress == 0xff)
                        return groups;

                    // Groups already in the network model come back null and are skipped by
                    // AddOrUpdateGroups.
                    int groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_CORRIDOR_LINKING_LINK_GROUP], 16);
                    var group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                    AddOrUpdateGroups(groups, appaddress, group);

                    groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_CORRIDOR_LINKING_CORRIDOR_GROUP], 16);
                    group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                    AddOrUpdateGroups(groups, appaddress, group);

                    groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_CORRIDOR_LINKING_OFFICE_GROUP], 16);
                    group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                    AddOrUpdateGroups(groups, appaddress, group);
                }
            }

            return groups;
        }

        //Error Reporting
        private async Task<Dictionary<int, List<Group>>> GetErrorLinkedGroups(string projectname,
                                                                              int networkaddress,
                                                                              int deviceaddress)
        {
            Dictionary<int, List<Group>> groups = new Dictionary<int, List<Group>>();

            List<string> ppattrnames = new List<string>
            {
                CBusConstants.PROPERTY_KEY_ERROR_REPORTING_ENABLE_GROUP,
                CBusConstants.PROPERTY_KEY_ERROR_REPORTING_TRIGGERGROUP,
                CBusConstants.PROPERTY_KEY_ERROR_REPORTING_RESEND_ACTIONSELECTOR,
                CBusConstants.PROPERTY_KEY_ERROR_REPORTING_ACKNOWLEDGEALL_ACTIONSELECTOR,
            };

            var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname,
                                                                                 networkaddress,
                                                                                 deviceaddress,
                                                                                 ppattrnames);

            int appaddress = 0xff;
            if (ppattr != null && ppattr.Any())
            {
                // No application index is involved, so the unit's application list is not needed
                // here.
                appaddress = CBusConstants.GROUP_ENABLE_GROUP_APP_ADDRESS;
                int groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_ERROR_REPORTING_ENABLE_GROUP], 16);
                var group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                AddOrUpdateGroups(groups, appaddress, group);

                appaddress = CBusConstants.GROUP_TRIGGER_GROUP_APP_ADDRESS;
                groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_ERROR_REPORTING_TRIGGERGROUP], 16);
                // Null here means the trigger group already exists in the network model.
                group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);

                // Picks the group to attach levels to in order: a newly built group, then one
                // already collected in this map, then the existing network group, so new action
                // selectors can still be added to an existing group.
                if (group == null && groups.ContainsKey(appaddress) && groups[appaddress].Any(x => x.Address == groupaddress))
                {
                    group = groups[appaddress].FirstOrDefault(x => x.Address == groupaddress);
                }

                if (group == null)
                    group = networkservice.LookupGroup(networkaddress, appaddress, groupaddress);

                int leveladdress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_ERROR_REPORTING_RESEND_ACTIONSELECTOR], 16);

                // Each action selector becomes a level only if the network model lacks it under
                // this group.
                var level = TryGetLevelIfNotExist(networkaddress, appaddress, groupaddress, leveladdress);

                // Ignores a null or 0xff group, a null level, or a level address already on the
                // group.
                AddOrUpdateLevel(group, level);

                // When resend and acknowledge-all share one address, the second level is dropped
                // by the duplicate check in AddOrUpdateLevel.
                leveladdress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_ERROR_REPORTING_ACKNOWLEDGEALL_ACTIONSELECTOR], 16);

                level = TryGetLevelIfNotExist(networkaddress, appaddress, groupaddress, leveladdress);

                AddOrUpdateLevel(group, level);

                // Added last so both levels are already attached to the group when it enters the
                // map.
                AddOrUpdateGroups(groups, appaddress, group);
            }

            return groups;
        }

        /// <summary>
        /// Collects the measurement request group under the trigger-group application, the four
        /// alarm enable groups under the enable-group application, and the four alarm groups under
        /// the application picked by the sensor alarm selector.
        /// </summary>
        private async Task<Dictionary<int, List<Group>>> GetMeasurementLinkedGroups(string projectname, int networkaddress, int deviceaddress, IEnumerable<int> applications)
        {
            Dictionary<int, List<Group>> groups = new Dictionary<int, List<Group>>();

            List<string> ppattrnames = new List<string>
            {
                CBusConstants.PROPERTY_KEY_MEASUREMENT_REQUEST_GROUP,
                CBusConstants.PROPERTY_KEY_APPLICATION_SELECTOR_FOR_SENSOR_ALARM_GROUPS,

                CBusConstants.PROPERTY_KEY_HIGH_TEMP_ALARM_GROUP,
                CBusConstants.PROPERTY_KEY_HIGH_TEMP_ALARM_ENABLE_GROUP,

                CBusConstants.PROPERTY_KEY_LOW_TEMP_ALARM_GROUP,
                CBusConstants.PROPERTY_KEY_LOW_TEMP_ALARM_ENABLE_GROUP,

                CBusConstants.PROPERTY_KEY_HIGH_HUMIDITY_ALARM_GROUP,
                CBusConstants.PROPERTY_KEY_HIGH_HUMIDITY_ALARM_ENABLE_GROUP,

                CBusConstants.PROPERTY_KEY_LOW_HUMIDITY_ALARM_GROUP,
                CBusConstants.PROPERTY_KEY_LOW_HUMIDITY_ALARM_ENABLE_GROUP,
            };

            var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname,
                                                                                 networkaddress,
                                                                                 deviceaddress,
                                                                                 ppattrnames);
            int appaddress = 0xff;
            if (ppattr != null && ppattr.Any())
            {
                // The request group and the enable groups do not depend on the application list,
                // so they are collected before the selector is read.
                appaddress = CBusConstants.GROUP_TRIGGER_GROUP_APP_ADDRESS;
                int groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_MEASUREMENT_REQUEST_GROUP], 16);
                var group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                AddOrUpdateGroups(groups, appaddress, group);

                appaddress = CBusConstants.GROUP_ENABLE_GROUP_APP_ADDRESS;
                groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_HIGH_TEMP_ALARM_ENABLE_GROUP], 16);
                group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                AddOrUpdateGroups(groups, appaddress, group);

                groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_LOW_TEMP_ALARM_ENABLE_GROUP], 16);
                group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                AddOrUpdateGroups(groups, appaddress, group);

                groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_HIGH_HUMIDITY_ALARM_ENABLE_GROUP], 16);
                group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                AddOrUpdateGroups(groups, appaddress, group);

                groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_LOW_HUMIDITY_ALARM_ENABLE_GROUP], 16);
                group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                AddOrUpdateGroups(groups, appaddress, group);

                // Selector is an index into the unit's application list, like the indicator and
                // corridor selectors.
                int appIndex = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_APPLICATION_SELECTOR_FOR_SENSOR_ALARM_GROUPS], 16);

                if (applications.Any() && applications.Count() > appIndex)
                {
                    appaddress = applications.ElementAt(appIndex);

                    // An unused slot returns early, but the request and enable groups gathered
                    // above are still returned.
                    if (appaddress == 0xff)
                        return groups;

                    // The four alarm groups share the selected application; duplicate addresses
                    // among them collapse to one entry.
                    groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_HIGH_TEMP_ALARM_GROUP], 16);
                    group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                    AddOrUpdateGroups(groups, appaddress, group);

                    groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_LOW_TEMP_ALARM_GROUP], 16);
                    group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                    AddOrUpdateGroups(groups, appaddress, group);

                    groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_HIGH_HUMIDITY_ALARM_GROUP], 16);
                    group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                    AddOrUpdateGroups(groups, appaddress, group);

                    groupaddress = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_LOW_HUMIDITY_ALARM_GROUP], 16);
                    group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                    AddOrUpdateGroups(groups, appaddress, group);
                }
            }

            return groups;
        }

        //Scenes
        private async Task<Dictionary<int, List<Group>>> GetSceneLinkedGroups(string projectname, int networkaddress, int deviceaddress, IEnumerable<int> applications)
        {
            Dictionary<int, List<Group>> groups = new Dictionary<int, List<Group>>();

            List<string> ppattrnames = new List<string>
            {
                CBusConstants.PROPERTY_KEY_NUMBER_OF_SCENES,
                CBusConstants.PROPERTY_KEY_SCENE_OFFSETS,
                CBusConstants.PROPERTY_KEY_SCENE_BUCKET,
            };

            var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname,
                                                                                 networkaddress,
                                                                                 deviceaddress,
                                                                                 ppattrnames);

            int appaddress = 0xff;
            // Requiring all three keys prevents the indexers below from throwing when the unit has
            // no scene data.
            if (ppattr != null && ppattr.Any() &&
                ppattr.ContainsKey(CBusConstants.PROPERTY_KEY_NUMBER_OF_SCENES) &&
                ppattr.ContainsKey(CBusConstants.PROPERTY_KEY_SCENE_OFFSETS) &&
                ppattr.ContainsKey(CBusConstants.PROPERTY_KEY_SCENE_BUCKET))
            {
                int sceneCount = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_NUMBER_OF_SCENES], 16);
                var sceneOffsets = DataHelper.ConvertHexaIntArrayToIntArray(ppattr[CBusConstants.PROPERTY_KEY_SCENE_OFFSETS]);

                var sceneBucket = DataHelper.ConvertHexaIntArrayToIntArray(ppattr[CBusConstants.PROPERTY_KEY_SCENE_BUCKET]);

                // The mapper receives the count, offsets and bucket as read, so the scene layout
                // inside the bucket is decoded there.
                var nccKeyInputSceneCollection = NccKeyInputSceneMemoryMapper.InitialiseFromBucket(sceneCount, sceneOffsets, sceneBucket);

                foreach (var scene in nccKeyInputSceneCollection.Scenes)
                {
                    Group group = null;
                    Level level = null;

                    // Reset for every scene because scene items below overwrite appaddress with
                    // their own application.
                    appaddress = CBusConstants.GROUP_TRIGGER_GROUP_APP_ADDRESS;
                    int groupaddress = scene.TriggerGroupAddress;

                    // A trigger address of 0xff means the scene has no trigger, so neither group
                    // nor level is collected for it.
                    if (groupaddress != 0xff)
                    {
                        group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                        // Several scenes may share a trigger group; this finds the instance an
                        // earlier scene already put in the map so the new action selector joins
                        // it.
                        if (group == null && groups.ContainsKey(appaddress) && groups[appaddress].Any(x => x.Address == groupaddress))
                        {
                            group = groups[appaddress].FirstOrDefault(x => x.Address == groupaddress);
                        }

                        if (group == null)
                            group = networkservice.LookupGroup(networkaddress, appaddress, groupaddress);

                        // The scene's trigger action selector becomes the level under the trigger
                        // group.
                        int leveladdress = scene.TriggerActionSelector;
                        level = TryGetLevelIfNotExist(networkaddress, appaddress, groupaddress, leveladdress);

                        AddOrUpdateLevel(group, level);

                        AddOrUpdateGroups(groups, appaddress, group);
                    }

                    foreach (var item in scene.SceneItems)
                    {
                        // Item application indices are 1-based, so 0 becomes -1 and the item is
                        // skipped; for example 2 selects applications[1].
                        int appIndex = item.ApplicationIndex - 1;

                        if (appIndex > -1 && applications.Any() && applications.Count() > appIndex)
                        {
                            appaddress = applications.ElementAt(appIndex);

                            // An unused application slot skips just this item, not the whole
                            // scene.
                            if (appaddress == 0xff)
                            {
                                continue;
                            }

                            groupaddress = item.GroupAddress;
                            int leveladdress = item.Level;
                            // Null when the group already exists, in which case AddOrUpdateLevel
                            // and AddOrUpdateGroups both ignore it and the item contributes
                            // nothing.
                            group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);

                            // A negative level marks an item with no level, so only its group is
                            // collected.
                            if (leveladdress >= 0)
                            {
                                level = TryGetLevelIfNotExist(networkaddress, appaddress, groupaddress, leveladdress);

                                AddOrUpdateLevel(group, level);
                            }

                            AddOrUpdateGroups(groups, appaddress, group);
                        }
                    }

                    group = null;
                    level = null;
                }
            }

            return groups;
        }

        //Sequences
        private async Task<Dictionary<int, List<Group>>> GetSequenceLinkedGroups(string projectname, int networkaddress, int deviceaddress, IEnumerable<int> applications)
        {
            Dictionary<int, List<Group>> groups = new Dictionary<int, List<Group>>();

            List<string> ppattrnames = new List<string>
            {
                CBusConstants.PROPERTY_KEY_NUMBER_OF_SEQUENCES,
                CBusConstants.PROPERTY_KEY_SEQUENCE_OFFSETS,
                CBusConstants.PROPERTY_KEY_SEQUENCE_BUCKET,
            };

            var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname,
                                                                                 networkaddress,
                                                                                 deviceaddress,
                                                                                 ppattrnames);

            int appaddress = 0xff;
            if (ppattr != null && ppattr.Any() &&
                ppattr.ContainsKey(CBusConstants.PROPERTY_KEY_NUMBER_OF_SEQUENCES) &&
                ppattr.ContainsKey(CBusConstants.PROPERTY_KEY_SEQUENCE_OFFSETS) &&
                ppattr.ContainsKey(CBusConstants.PROPERTY_KEY_SEQUENCE_BUCKET))
            {
                // As with scenes, the three attributes are only read after all their keys are
                // confirmed present.
                int sequenceCount = DataHelper.ConvertToInteger(ppattr[CBusConstants.PROPERTY_KEY_NUMBER_OF_SEQUENCES], 16);
                var sequenceOffsets = DataHelper.ConvertHexaIntArrayToIntArray(ppattr[CBusConstants.PROPERTY_KEY_SEQUENCE_OFFSETS]);

                var sequenceBucket = DataHelper.ConvertHexaIntArrayToIntArray(ppattr[CBusConstants.PROPERTY_KEY_SEQUENCE_BUCKET]);

                var nccKeyInputSequenceCollection = NccKeyInputSequenceMemoryMapper.InitialiseFromBucket(sequenceCount, sequenceOffsets, sequenceBucket);


                foreach (var sequence in nccKeyInputSequenceCollection.Sequences)
                {
                    Level level = null;
                    Group group = null;

                    appaddress = CBusConstants.GROUP_TRIGGER_GROUP_APP_ADDRESS;
                    int groupaddress = sequence.TriggerGroupAddress;

                    // 0xff means the sequence has no trigger group.
                    if (groupaddress != 0xff)
                    {
                        group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                        // Reuses a trigger group that an earlier sequence in this map already
                        // collected, so action selectors from several sequences merge on one
                        // instance.
                        if (group == null && groups.ContainsKey(appaddress) && groups[appaddress].Any(x => x.Address == groupaddress))
                        {
                            group = groups[appaddress].FirstOrDefault(x => x.Address == groupaddress);
                        }

                        if (group == null)
                            group = networkservice.LookupGroup(networkaddress, appaddress, groupaddress);

                        int leveladdress = sequence.TriggerActionSelector;
                        level = TryGetLevelIfNotExist(networkaddress, appaddress, groupaddress, leveladdress);

                        AddOrUpdateLevel(group, level);

                        AddOrUpdateGroups(groups, appaddress, group);
                    }

                    foreach (var item in sequence.SequenceItems)
                    {
                        // Reset per item so values from a previous item never leak; -1 index, 0xff
                        // application and group, and -1 level mean not set.
                        int appIndex = -1;

                        appaddress = 0xff;
                        groupaddress = 0xff;
                        int leveladdress = -1;

                        // Lighting items name their application by 1-based index into the unit's
                        // application list.
                        if (item is NccKeyInputSequenceItemLighting lItem)
                        {
                            appIndex = lItem.ApplicationIndex - 1;
                            groupaddress = lItem.GroupAddress;
                            leveladdress = lItem.Level;
                        }
                        // Trigger items use the fixed trigger-group application, so no index
                        // lookup is needed.
                        if (item is NccKeyInputSequenceItemTrigger tItem)
                        {
                            appaddress = CBusConstants.GROUP_TRIGGER_GROUP_APP_ADDRESS;
                            groupaddress = tItem.GroupAddress;
                            leveladdress = tItem.Level;
                        }
                        // Enable items use the fixed enable-group application.
                        if (item is NccKeyInputSequenceItemEnable eItem)
                        {
                            appaddress = CBusConstants.GROUP_ENABLE_GROUP_APP_ADDRESS;
                            groupaddress = eItem.GroupAddress;
                            leveladdress = eItem.Level;
                        }
                        // Lighting label items carry no level, so leveladdress stays -1 and only
                        // the group is collected.
                        if (item is NccKeyInputSequenceItemLightingLabel llItem)
                        {
                            appIndex = llItem.ApplicationIndex - 1;
                            groupaddress = llItem.GroupAddress;
                        }

                        if (item is NccKeyInputSequenceItemTrigger tlItem)
                        {
                            appaddress = CBusConstants.GROUP_TRIGGER_GROUP_APP_ADDRESS;
                            groupaddress = tlItem.GroupAddress;
                            leveladdress = tlItem.Level;
                        }

                        // Only lighting-type items set an index; an index past the end of the list
                        // leaves appaddress at 0xff and the item is skipped below.
                        if (appIndex > -1)
                        {
                            if (applications.Any() && applications.Count() > appIndex)
                            {
                                appaddress = applications.ElementAt(appIndex);

                                if (appaddress == 0xff)
                                {
                                    continue;
                                }
                            }
                        }

                        // Both an application and a group are required; an item missing either
                        // contributes nothing.
                        if (appaddress != 0xff && groupaddress != 0xff)
                        {
                            group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);

                            // -1 means the item carries no level.
                            if (leveladdress != -1)
                            {
                                level = TryGetLevelIfNotExist(networkaddress, appaddress, groupaddress, leveladdress);

                                AddOrUpdateLevel(group, level);
                            }

                            AddOrUpdateGroups(groups, appaddress, group);
                        }
                    }
                    level = null;
                    group = null;
                }
            }

            return groups;
        }

        /// <summary>
        /// Attaches a level to a group in place, keeping at most one level per address on each
        /// group. Null or 0xff groups, null levels and already present addresses are ignored, so
        /// calling it with the results of TryGetLevelIfNotExist is harmless when nothing new was
        /// found.
        /// </summary>
        private void AddOrUpdateLevel(Group group, Level level)
        {
            if (group == null || group.Address == 0xff)
                return;

            if (level == null)
                return;

            if (group.ObservableLevelsCache.Items.Any(x => x.Address == level.Address))
                return;

            group.AddLevel(level);
        }

        /// <summary>
        /// Merges every application entry of the source map into the target; a null or empty source
        /// leaves the target unchanged.
        /// </summary>
        private void AddOrUpdateGroups(Dictionary<int, List<Group>> targetdictionary, Dictionary<int, List<Group>> sourcedictionary)
        {
            if (sourcedictionary == null || !sourcedictionary.Any())
                return;

            foreach (var pair in sourcedictionary)
            {
                AddOrUpdateGroups(targetdictionary, pair.Key, pair.Value);
            }
        }

        /// <summary>
        /// Adds each group of one application to the map, skipping everything when the application
        /// is 0xff or the list is null or empty.
        /// </summary>
        private void AddOrUpdateGroups(Dictionary<int, List<Group>> appgroupdictionary, int appaddress, IEnumerable<Group> groups)
        {
            if (appaddress == 0xff)
                return;

            if (groups == null || !groups.Any())
                return;

            // This assignment changes only the local parameter, so callers must pass a non-null
            // map for the result to be visible to them.
            if (appgroupdictionary == null)
                appgroupdictionary = new Dictionary<int, List<Group>>();

            foreach (var group in groups)
            {
                AddOrUpdateGroups(appgroupdictionary, appaddress, group);
            }
        }

        /// <summary>
        /// Adds one group under one application while keeping one instance per group address. A new
        /// address is appended, a known address has the incoming group's levels copied onto the
        /// instance already stored, and a new application gets a fresh list. For example, adding
        /// group 5 with level 2 when group 5 already holds level 1 leaves that stored group with
        /// levels 1 and 2.
        /// </summary>
        private void AddOrUpdateGroups(Dictionary<int, List<Group>> groups, int appaddress, Group group)
        {
            if (appaddress == 0xff)
                return;

            if (group == null)
                return;

            // Group address 0xff marks an unset or out-of-range group from the decoders, so it is
            // never queued.
            if (group.Address == 0xff)
                return;

            // As in the list overload, a new map here is local only; the caller's map must already
            // exist.
            if (groups == null)
                groups = new Dictionary<int, List<Group>>();

            if (groups.ContainsKey(appaddress) && !groups[appaddress].Any(x => x.Address == group.Address))
            {
                groups[appaddress].Add(group);
            }
            else if (groups.ContainsKey(appaddress) && groups[appaddress].Any(x => x.Address == group.Address))
            {
                // The incoming Group object is discarded after its levels are copied, so later
                // changes to it do not reach the map.
                var cached = groups[appaddress].FirstOrDefault(x => x.Address == group.Address);

                foreach (var item in group.ObservableLevelsCache.Items)
                {
                    AddOrUpdateLevel(cached, item);
                }
            }
            else if (!groups.ContainsKey(appaddress))
            {
                groups[appaddress] = new List<Group>() { group };
            }
        }

        /// <summary>
        /// Reads the widget's bucket and turns the low two bits of the byte at the given position
        /// into an index into the unit's application list. Returns true with that application
        /// address, which may itself be 255, or false with 255 when the position is -1, the bucket
        /// is missing, the bucket is not 14 long, or the index is past the list.
        /// </summary>
        private bool GetApplicationAddressFromBucketArray(Dictionary<string, string> ppattr,
                                                              int widgetindex,
                                                              int positionofappindex,
                                                              IEnumerable<int> applications,
                                                              out int appaddress)
        {
            appaddress = 0xff;

            if (positionofappindex == -1)
                return false;

            var bufferKey = string.Format(CBusConstants.PROPERTY_KEY_WIDGET_PROPERTIES_SPECIFIC_PROPERTY_STRUCT_BUCKET, widgetindex);
            if (ppattr.ContainsKey(bufferKey))
            {
                var buffer = DataHelper.ConvertHexaIntArrayToIntArray(ppattr[bufferKey]);
                // With the length fixed at 14, the second test only matters for a position of 14
                // or more, which then fails the lookup.
                if (buffer.Length == 14 && buffer.Length > positionofappindex)
                {
                    // Only two bits are used, so the index is always 0 to 3 whatever the higher
                    // bits hold; 0x06 gives index 2.
                    int index = buffer[positionofappindex] & 0x3;
                    if (applications.Any() && applications.Count() > index)
                    {
                        appaddress = applications.ElementAt(index);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a group from the bucket byte at the given position when the network model has no
        /// group there. Returns true only when a new group was built; an existing group, a missing
        /// or wrongly sized bucket, or a byte outside 0 to 255 all return false with a null group.
        /// </summary>
        private bool GetGroupFromBucketArray(int networkaddress,
                                                 Dictionary<string, string> ppattr,
                                                 int widgetindex,
                                                 int positionofgroupaddr,
                                                 int appaddress,
                                                 out Group group)
        {
            group = null;
            var bufferKey = string.Format(CBusConstants.PROPERTY_KEY_WIDGET_PROPERTIES_SPECIFIC_PROPERTY_STRUCT_BUCKET, widgetindex);
            if (ppattr.ContainsKey(bufferKey))
            {
                var buffer = DataHelper.ConvertHexaIntArrayToIntArray(ppattr[bufferKey]);
                if (buffer.Length == 14 && buffer.Length > positionofgroupaddr)
                {
                    int groupaddress = 0xff;
                    if (buffer[positionofgroupaddr] >= 0x00 && buffer[positionofgroupaddr] <= 0xff)
                    {
                        groupaddress = buffer[positionofgroupaddr];
                        group = TryGetGroupIfNotExist(networkaddress, appaddress, groupaddress);
                        // False for an existing group tells callers there is nothing to queue for
                        // this position.
                        return group != null;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a new Group for the address when the network model has none, or null when it
        /// already exists, so callers can treat null as nothing to create. The name comes from the
        /// application's default group name template formatted with the address.
        /// </summary>
        private Group TryGetGroupIfNotExist(int networkaddress, int appaddress, int selectedGroupAddress)
        {
            Group group = null;
            if (networkservice.LookupGroup(networkaddress, appaddress, selectedGroupAddress) == null)
            {
                string name = string.Format(GetDefaultGroupName(appaddress), selectedGroupAddress);
                // One "(1)" suffix is appended when the formatted name is already taken; the
                // suffixed name is not checked again.
                if (networkservice.GroupNameExists(networkaddress, appaddress, name))
                {
                    name += "(1)";
                }

                group = new Group
                {
                    Address = selectedGroupAddress,
                    Name = name
                };
            }

            return group;
        }

        /// <summary>
        /// Level counterpart of TryGetGroupIfNotExist: null when the level already exists under the
        /// group, otherwise a new Level named from the application's default level template with
        /// the address as argument 0.
        /// </summary>
        private Level TryGetLevelIfNotExist(int networkaddress, int appaddress, int groupaddress, int selectedleveladdress)
        {
            Level level = null;
            if (networkservice.LookupLevel(networkaddress, appaddress, groupaddress, selectedleveladdress) == null)
            {
                string name = string.Format(GetDefaultLevelName(appaddress), selectedleveladdress);
                if (networkservice.LevelNameExists(networkaddress, appaddress, groupaddress, name))
                {
                    name += "(1)";
                }

                level = new Level
                {
                    Address = selectedleveladdress,
                    Name = name
                };
            }

            return level;
        }

        /// <summary>
        /// Builds a level from the bucket byte at the given position when the network model lacks
        /// it under the given group. Returns true only when a new level was built; an existing
        /// level, a missing or wrongly sized bucket, or a byte outside 0 to 255 return false with a
        /// null level.
        /// </summary>
        private bool GetLevelFromBucketArray(int networkaddress,
                                                 Dictionary<string, string> ppattr,
                                                 int widgetindex,
                                                 int positionofleveladdr,
                                                 int appaddress,
                                                 int groupaddress,
                                                 out Level level)
        {
            level = null;
            var bufferKey = string.Format(CBusConstants.PROPERTY_KEY_WIDGET_PROPERTIES_SPECIFIC_PROPERTY_STRUCT_BUCKET, widgetindex);
            if (ppattr.ContainsKey(bufferKey))
            {
                var buffer = DataHelper.ConvertHexaIntArrayToIntArray(ppattr[bufferKey]);
                if (buffer.Length == 14 && buffer.Length > positionofleveladdr)
                {
                    // 256 is only an initial value; it is replaced before use whenever the byte is
                    // in range, and an out-of-range byte returns false.
                    int leveladdress = 256;
                    if (buffer[positionofleveladdr] >= 0x00 && buffer[positionofleveladdr] <= 0xff)
                    {
                        leveladdress = buffer[positionofleveladdr];
                        if (networkservice.LookupLevel(networkaddress, appaddress, groupaddress, leveladdress) == null)
                        {
                            string name = string.Format(GetDefaultLevelName(appaddress), leveladdress);
                            // Same single "(1)" suffix rule as for groups, checked within this
                            // group.
                            if (networkservice.LevelNameExists(networkaddress, appaddress, groupaddress, name))
                            {
                                name += "(1)";
                            }

                            level = new Level
                            {
                                Address = leveladdress,
                                Name = name
                            };

                            return true;
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Picks the default group name template by application: trigger-group and enable-group
        /// applications have their own, and every other address, including lighting applications,
        /// gets the lighting template.
        /// </summary>
        private static string GetDefaultGroupName(int applicationaddress)
        {
            // Constant patterns in the switch expression require the two application addresses to
            // be compile-time constants.
            var result = applicationaddress switch
            {
                CBusConstants.GROUP_TRIGGER_GROUP_APP_ADDRESS => Networks.Group_DefaultTriggerGroupName,
                CBusConstants.GROUP_ENABLE_GROUP_APP_ADDRESS => Networks.Group_DefaultEnableGroupName,
                _ => Networks.Group_DefaultLightingGroupName,
            };

            return result;
        }

        /// <summary>
        /// Level counterpart of GetDefaultGroupName, using the same three-way choice.
        /// </summary>
        private static string GetDefaultLevelName(int applicationaddress)
        {
            var result = applicationaddress switch
            {
                CBusConstants.GROUP_TRIGGER_GROUP_APP_ADDRESS => Networks.Level_DefaultTriggerLevelName,
                CBusConstants.GROUP_ENABLE_GROUP_APP_ADDRESS => Networks.Level_DefaultEnableLevelName,
                _ => Networks.Level_DefaultLightingLevelName,
            };

            return result;
        }


        /// <summary>
        /// Reads the unit's Application attribute as whitespace-separated hexadecimal tokens and
        /// returns them in stored order, since every collector indexes into this order. For example
        /// "38 CA FF" gives 56, 202 and 255. A missing attribute gives an empty list.
        /// </summary>
        private async Task<IEnumerable<int>> GetApplicationsAsync(string projectname, int networkaddress, int deviceaddress)
        {
            List<int> applications = new List<int>();

            var ppattr = await deploymentqueueservice.ReadPPAttributesAsync(projectname,
                                                                                 networkaddress,
                                                                                 deviceaddress,
                                                                                 new[] { "Application" }
                                                                                );

            // GetValueOrDefault returns null for a missing key, which leaves the list empty
            // instead of throwing.
            var appstring = ppattr.GetValueOrDefault("Application");

            if (appstring != null)
                applications = appstring
                               .Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
                               .Select(s => Convert.ToInt32(s, 16))
                               .ToList();

            return applications;
        }
        #endregion

        /// <summary>
        /// Tries to create applications that do not already exist.
        /// </summary>
        /// <param name="networkaddress">Address of the CBus network.</param>
        /// <param name="applicationAddresses">The application addresses.</param>
        public async Task TryCreateApplications(int networkaddress, IEnumerable<int> applicationAddresses)
        {
            Log.Trace("Entered TryCreateApplications");

            // The query is lazy: the lookups and name formatting run only when
            // CreateMultipleApplicationsAsync enumerates it, and again on each further
            // enumeration.
            IEnumerable<Application> applications = applicationAddresses
                .Distinct()
                .Where(appaddress => appaddress != 255 && networkservice.LookupApplication(networkaddress, appaddress) == null)
                .Select(x => new Application
                {
                    Address = x,
                    Name = FormatAppName(x),
                    Description = string.Empty
                });

            try
            {
                await networkservice.CreateMultipleApplicationsAsync(networkaddress, applications);
            }
            catch (Exception exception)
            {
                Log.Error(exception);

                await dialogService?.ShowErrorDialogAsync(Networks.Error_FailedApplicationCreation, exception.Message);
            }
            finally
            {
                Log.Trace("Exited TryCreateApplications");
            }

            // Names each new application from its formatted default name, adding one "(1)" suffix
            // when that name is already used in the network.
            string FormatAppName(int appAddress)
            {
                var name = CBusConstants.GetFormattedApplicationName(appAddress);

                if (networkservice.ApplicationNameExists(networkaddress, name))
                {
                    name += "(1)";
                }

                return name;
            }
        }

        #region Custom Properties
        /// <summary>
        /// Create extra properties into db for the device being depolyed asynchronously.
        /// </summary>
        /// <param name="unittype">Unit type.</param>
        /// <param name="networkAddress">Network address.</param>
        /// <param name="unitAddress">Device unit address.</param>
        /// <returns>Task.</returns>
        public async Task CreateExtraPropertiesIfRequired(string projectName, string unittype, string deviceoid, int networkAddress, int unitAddress, bool isDeviceAddition)
        {
            await AddKeyInputDevice_DefaultAndCustomProperties(projectName, deviceoid, networkAddress, unitAddress);
        }
        #endregion

        /// <summary>
        /// Writes the key input unit's custom properties, then its default PP values, then saves
        /// the project. The save comes last so that both sets of changes are included in it.
        /// </summary>
        protected async Task AddKeyInputDevice_DefaultAndCustomProperties(string projectName, string keyInputOid,
                                                                          int networkAddress, int unitAddress)
        {
            // Each key-value pair of the constant dictionary becomes one CustomProperty with the
            // key as Name and the value as Value.
            var customPropertyList = CBusConstants.KeyInputUnitCustomProperties.Select(property => new CustomProperty
            {
                Name = property.Key,
                Value = property.Value
            })
            .ToList();

            // Unit path built from project name and object id; for project Demo and object 42 this
            // gives //Demo/!42.
            string unitPath = "//" + projectName + "/!" + keyInputOid;
            await _CreateMultipleCustomProperties(customPropertyList, unitPath, null);

            // The default PP values are applied through a database PP session for the same unit.
            await _CreateMultiplePpProperties(DeviceConstants.KeyInputUnitDefaultPpProperties, keyInputOid, projectName, networkAddress, unitAddress);
            await CGate.SendProjectSaveAsync(projectName);
        }

        /// <summary>
        /// Opens a database PP session for the unit, loads its record from /db// plus the project
        /// and object id, sets each name and value, and saves the record back to the same path. A
        /// null or empty list returns before any session is opened.
        /// </summary>
        private async Task _CreateMultiplePpProperties(Dictionary<string, string> ppList, string unitOid, string projectName, int networkAddress, int unitAddress)
        {
            if (ppList == null || !ppList.Any())
            {
                return;
            }
            var sourcePath = "/db//" + projectName + "/!" + unitOid;
            // Opened before the try block, so if opening throws there is no session to dispose.
            var session = await CGate.StartDatabasePPSession(projectName, networkAddress, unitAddress);
            try
            {
                // The record is loaded first so that the set commands change the unit's stored
                // values and the save writes them back to the same path.
                await CGate.SendPPLoadCommand(session.SessionName, sourcePath);

                // Deconstructing each KeyValuePair gives the PP name and value; values are sent
                // one command at a time in dictionary order.
                foreach (var (ppName, ppValue) in ppList)
                {
                    await CGate.SendPPSetCommandAsync(session.SessionName, ppName, ppValue);
                }

                await CGate.SendPPSaveCommandAsync(session.SessionName, sourcePath, string.Empty);
            }
            finally
            {
                // The session is disposed whether the load, set or save commands succeed or throw.
                if (session != null) await session.DisposeAsync();
            }
        }
    }
}
