/*
 * Event argument classes for the property editor. One carries what identifies an object to
 * display: object type, OID, project, network and device addresses, and optional line, device and
 * channel indexes. The other carries what a save covers. Both have parameterless constructors plus
 * convenience constructors that only copy their arguments into settable properties.
 */
using System;
using System.Collections.Generic;

namespace IxneNor.CBus.PropertyEditor
{
    public class PropertyEditorDisplayArgs : EventArgs
    {
        public string OID { get; set; } = string.Empty;

        public string ProjectName { get; set; } = string.Empty;

        public PropertyEditorDisplayArgs()
        {
        }

        /// <summary>
        /// Copies every argument, so a null oid or projectname passed here replaces the
        /// empty-string defaults.
        /// </summary>
        public PropertyEditorDisplayArgs(
            PropertyEditorObjectType objtype,
            string oid,
            int? networkaddress,
            int? address,
            bool? fromnetwork,
            string projectname,
            bool ismatchedProjectDevice = false,
            int? linenumber = null,
            int? deviceindex = null,
            int? channelindex = null)
        {
            Address = address;
            FromNetwork = fromnetwork;
            NetworkAddress = networkaddress;
            ObjectType = objtype;
            OID = oid;
            ProjectName = projectname;
            IsMatchedProjectDevice = ismatchedProjectDevice;
            LineNumber = linenumber;
            DeviceIndex = deviceindex;
            ChannelIndex = channelindex;
        }

        /// <summary>
        /// Form used for DALI devices: the DALI short address and channel give the device and
        /// channel indexes.
        /// </summary>
        public PropertyEditorDisplayArgs(
            PropertyEditorObjectType type,
            int? networkaddress,
            int? deviceaddress,
            string projectname,
            int? linenumber = null,
            int? daliAddress = null,
            int? daliChannel = null,
            bool? isonnetwork = null)
        {
            // This form never sets OID or IsMatchedProjectDevice, so they keep the empty string
            // and false. The isonnetwork argument ends up in FromNetwork.
            ObjectType = type;
            NetworkAddress = networkaddress;
            Address = deviceaddress;
            ProjectName = projectname;
            LineNumber = linenumber;
            DeviceIndex = daliAddress;
            ChannelIndex = daliChannel;
            FromNetwork = isonnetwork;
        }

        public int? LineNumber { get; set; }

        public int? DeviceIndex { get; set; }

        public int? ChannelIndex { get; set; }

        public int? Address { get; set; }

        public bool? FromNetwork { get; set; }

        public int? NetworkAddress { get; set; }

        public PropertyEditorObjectType ObjectType { get; set; }

        public bool IsMatchedProjectDevice { get; set; }
    }

    public class PropertyEditorSaveArgs : EventArgs
    {
        public PropertyEditorSaveArgs()
        {
        }

        /// <summary>
        /// Leaves SaveTabs false and ReloadDaliUnitAddresses as an empty set, so callers set those
        /// afterwards.
        /// </summary>
        public PropertyEditorSaveArgs(int? network, string projectName, int? deviceaddress = null)
        {
            Network = network;
            ProjectName = projectName;
            DeviceAddress = deviceaddress;
        }

        public int? Network { get; set; }

        public string ProjectName { get; set; } = string.Empty;

        public int? DeviceAddress { get; set; }

        public bool SaveTabs { get; set; } = false;

        /// <summary>
        /// Starts as an empty HashSet so handlers can add to it without a null check. Because it is
        /// a set, adding the same address twice keeps only one entry.
        /// </summary>
        public ISet<int> ReloadDaliUnitAddresses { get; set; } = new HashSet<int>();
    }
}
