/*
 * Shapes for the per-line extended parameters of a DALI proxy. DaliExtParamProxyLineResponse
 * gathers fifteen numbered entries, and most of them wrap a single int, a set of members or a
 * string-to-int map in a small class of its own. Separate classes wrap the same kind of value
 * (group, interval, level, threshold), so each field keeps a distinct type. There is no logic
 * here, and every reference-typed property starts as null until it is set.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.Json;

namespace IxneNor.CBus.Models.Dali.ExtParams
{
    public class DaliExtParamProxyLineResponse
    {
        public DaliExtParamProxyLineMemberResponse StatusCorrectionMask { get; set; } //1
        public DaliExtParamProxyLineGroupResponse WboEnableGroup { get; set; } //2
        public DaliExtParamProxyLineIntervalResponse StatusUpdatingInterval { get; set; } //3
        public DaliExtParamProxyLineIntervalResponse StatusCorrectionInterval { get; set; } //4
        public DaliExtParamProxyLineLevelResponse WboEnableGroupRestoreLevel { get; set; } //5
        public DaliExtParamProxyLineShortAddressToOidResponse ShortAddressToOid { get; set; } //6

        /// <summary>
        /// These two entries are typed as object, so a reader has to check the runtime type before
        /// using either value.
        /// </summary>
        public object OidToShortAddress { get; set; } //7
        public object SceneTriggerMap { get; set; } //8
        public DaliLineObjectPropertyResponse[] ObjectProperties { get; set; } //9
        /// <summary>
        /// An array of single-int entries, whose length is not fixed here.
        /// </summary>
        public DaliExtParamProxyLineLampRunningTimeResponse[] LampRunningTime { get; set; } //10
        public DaliExtParamProxyLineThresholdResponse MissingDeviceThreshold { get; set; } //11
        public DaliExtParamProxyLineMemberResponse RemoteOnMask { get; set; } //12
        public DaliExtParamProxyLineMemberResponse RemoteOffMask { get; set; } //13
        public DaliExtParamProxyLineMemberResponse UsedDevices { get; set; } //14
        /// <summary>
        /// Unlike the single masks above, this is an array, so it can hold several member sets.
        /// </summary>
        public DaliExtParamProxyLineMemberResponse[] VirtualGroups { get; set; } //15
    }
    
    public class DaliExtParamProxyLineLampRunningTimeResponse
    {
        public int Time { get; set; }
    }

    public class DaliExtParamProxyLineGroupResponse
    {
        public int Group { get; set; }
    }

    public class DaliExtParamProxyLineIntervalResponse
    {
        public int Interval { get; set; }
    }

    public class DaliExtParamProxyLineLevelResponse
    {
        public int Level { get; set; }
    }

    public class DaliExtParamProxyLineThresholdResponse
    {
        public int Threshold { get; set; }
    }

    public class DaliExtParamProxyLineMemberResponse
    {
        /// <summary>
        /// Because this is a HashSet, a member listed twice is kept only once, and insertion order
        /// is not preserved.
        /// </summary>
        public HashSet<int> Members { get; set; }
    }

    public class DaliExtParamProxyLineShortAddressToOidResponse
    {
        /// <summary>
        /// Keys are strings, so any lookup must use the key's text form.
        /// </summary>
        public Dictionary<string, int> Map { get; set; }
    }

    public class DaliLineSceneTriggerMapResponse
    {
        public Dictionary<string, int> ActionSelector { get; set; }
        public int TriggerGroup { get; set; }
    }
}
