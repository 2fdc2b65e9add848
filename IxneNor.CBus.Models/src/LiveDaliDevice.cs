using ReactiveUI;
using IxneNor.CBus.Core.Classes;
using IxneNor.CBus.Models.Dali;
using IxneNor.CBus.Models.Dali.ExtParams;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IxneNor.CBus.Models
{
    /// <summary>
    /// Was formerly DaliEcgDetailsModel.
    /// Manages the data returned from the C-Bus Universal PC Interface about a DALI device on a DALI line.
    /// </summary>
    public class LiveDaliDevice : BaseModel
    {
        /// <summary>
        /// Backing fields for the reactive properties below. Each setter goes through
        /// RaiseAndSetIfChanged, so assigning an equal value raises no change notification.
        /// </summary>
        private int shortAddress;
        private bool isreconciled;
        private ObservableAsPropertyHelper<bool> isidentifiablehelper;
        /// <summary>
        /// One flag per DALI group, 1 to 16. The response constructor fills them from the 16-bit
        /// group membership mask.
        /// </summary>
        private bool daligroup1;
        private bool daligroup2;
        private bool daligroup3;
        private bool daligroup4;
        private bool daligroup5;
        private bool daligroup6;
        private bool daligroup7;
        private bool daligroup8;
        private bool daligroup9;
        private bool daligroup10;
        private bool daligroup11;
        private bool daligroup12;
        private bool daligroup13;
        private bool daligroup14;
        private bool daligroup15;
        private bool daligroup16;
        private bool isconflicting;
        private bool ismissing;
        private bool isbroken;
        private bool isscancomplete;
        private DeviceScanStage scanstage;

        /// <summary>
        /// Creates a blank device, as LiveDaliNetwork.GetOrCreateDevice does before scan data
        /// arrives. This constructor wires IsIdentifiable to the failure flags.
        /// </summary>
        public LiveDaliDevice()
        {
            // IsIdentifiable is true only while none of these four failure flags is set.
            // BrokenEmergencyBatteryFailure is not part of the test. Setting BrokenLampFailure to
            // true makes IsIdentifiable false. With deferSubscription the helper does not
            // subscribe until Value is first read.
            isidentifiablehelper = this.WhenAnyValue(x => x.BrokenControlGearFailure,
                                                     x => x.BrokenLampFailure,
                                                     x => x.BrokenEmergencyControlGearFailure,
                                                     x => x.BrokenEmergencyLampFailure,
                                                     (brokenControlGearFailure, brokenLampFailure, brokenEmergencyControlGearFailure, brokenEmergencyLampFailure) => !(brokenControlGearFailure || brokenLampFailure || brokenEmergencyControlGearFailure || brokenEmergencyLampFailure))
            .ToProperty(this, x => x.IsIdentifiable, deferSubscription: true);
        }

        /// <summary>
        /// Builds a device from a scan response, and device must not be null. When objectProperty
        /// is not null, lightingApplications must not be null either, because its Count is read to
        /// bounds-check the application index. Missing parts of the response fall back to empty
        /// strings, false flags or a zero status.
        /// </summary>
        public LiveDaliDevice(DaliEcgResponse device, bool isReconciled, bool? deviceUsed, DaliLineObjectPropertyResponse objectProperty, IList<int> lightingApplications) : this()
        {
            // Set default values for all of the string properties loaded from the response (ADDED in case the properties are null for mysterious reasons)
            ObjectId = string.Empty;
            DeviceType = string.Empty;
            Name = string.Empty;
            Description = string.Empty;
            Application = string.Empty;
            CBusGroup = string.Empty;
            DeviceUsed = null;

            // Set default values for all bool properties that are not reconciled or are just 0 or 1.
            BrokenControlGearFailure = false;
            BrokenLampFailure = false;
            BrokenEmergencyControlGearFailure = false;
            BrokenEmergencyBatteryFailure = false;
            BrokenEmergencyLampFailure = false;
            DaliGroupsRead = true;


            // A missing ObjectId becomes an empty string rather than null.
            ObjectId = device.ObjectId?.ToString() ?? String.Empty;

            ShortAddress = device.ShortAddress;

            // Each reported device type is turned into display text using the emergency sub-type,
            // and the results are joined with ", ". Two types give "A, B", and a null DeviceTypes
            // on the response gives an empty string.
            DeviceType = string.Join(", ", device.DeviceTypes?.DeviceTypes.Select(x => DaliConstants.ToDaliDisplayDeviceType(x, device.EmergencySubType)) ?? Enumerable.Empty<string>());

            // The group membership bitmask16, if present.
            if (device.CommonParams102 != null && device.CommonParams102.groupMembershipBitmask16 >= 0)
            {
                // Parse the 16 bit mask
                var mask = BitmaskUtilities.ParseBitmask16(device.CommonParams102.groupMembershipBitmask16);

                // Set the group membership properties appropriately
                this.DaliGroupsRead = true;
                // Element n of the parsed mask sets DaliGroup n+1, so element 0 is group 1 and
                // element 15 is group 16. A mask of 0 still counts as a successful read with no
                // memberships.
                this.DaliGroup1 = mask[0];
                this.DaliGroup2 = mask[1];
                this.DaliGroup3 = mask[2];
                this.DaliGroup4 = mask[3];
                this.DaliGroup5 = mask[4];
                this.DaliGroup6 = mask[5];
                this.DaliGroup7 = mask[6];
                this.DaliGroup8 = mask[7];
                this.DaliGroup9 = mask[8];
                this.DaliGroup10 = mask[9];
                this.DaliGroup11 = mask[10];
                this.DaliGroup12 = mask[11];
                this.DaliGroup13 = mask[12];
                this.DaliGroup14 = mask[13];
                this.DaliGroup15 = mask[14];
                this.DaliGroup16 = mask[15];
            }
            else
            {
                // Membership counts as not read when the parameter block is missing or the mask is
                // negative. DaliGroupsRead false lets callers tell this apart from a device that
                // belongs to no group.
                DaliGroupsRead = false;
                
                // Set the group membership properties to false
                this.DaliGroup1 = false;
                this.DaliGroup2 = false;
                this.DaliGroup3 = false;
                this.DaliGroup4 = false;
                this.DaliGroup5 = false;
                this.DaliGroup6 = false;
                this.DaliGroup7 = false;
                this.DaliGroup8 = false;
                this.DaliGroup9 = false;
                this.DaliGroup10 = false;
                this.DaliGroup11 = false;
                this.DaliGroup12 = false;
                this.DaliGroup13 = false;
                this.DaliGroup14 = false;
                this.DaliGroup15 = false;
                this.DaliGroup16 = false;
            }


            // IsReconciled and DeviceUsed come from the caller, not the response. A null
            // DeviceUsed means the database could not be consulted.
            IsReconciled = isReconciled;
            DeviceUsed = deviceUsed;
            // Reconciliation flags missing from the response are treated as false.
            IsBroken = device.IsBroken ?? false;
            IsMissing = device.IsMissing ?? false;
            IsConflicting = device.IsConflicting ?? false;

            
            // The application index selects an entry from lightingApplications, shown as that
            // entry's text. No objectProperty, or an index outside 0 to Count-1, gives an empty
            // string. With lightingApplications [10, 20], index 1 gives "20" and index 2 gives "".
            Application = objectProperty?.ApplicationIndex != null && objectProperty.ApplicationIndex >= 0 && objectProperty.ApplicationIndex < lightingApplications.Count ? lightingApplications[objectProperty.ApplicationIndex].ToString() : string.Empty;

            // No objectProperty gives an empty group string.
            CBusGroup = objectProperty?.GroupAddress.ToString() ?? string.Empty;

            // In the read-only status, element 0 is control gear failure and element 1 is lamp
            // failure. A missing block parses as 0, so both flags stay false. These assignments
            // override the defaults set at the top of the constructor.
            var readOnlyParams = BitmaskUtilities.ParseBitmask8(device.CommonReadOnlyParams102?.StatusBitmask8 ?? 0);
            BrokenControlGearFailure = readOnlyParams[0];
            BrokenLampFailure = readOnlyParams[1];

            // In the emergency failure status, element 0 is control gear, element 2 battery and
            // element 3 lamp failure. Element 1 is not read. A missing block parses as 0 and
            // leaves all three false.
            var emergency = BitmaskUtilities.ParseBitmask8(device.EmergencyStatus202?.FailureStatus ?? 0);
            BrokenEmergencyControlGearFailure = emergency[0];
            BrokenEmergencyBatteryFailure = emergency[2];
            BrokenEmergencyLampFailure = emergency[3];
        }
        #region Properties
        /// <summary>
        /// A unique identifier that is assigned by the ECG operation when first (re)imported to a network (not presently used in the UI).
        /// </summary>
        public string ObjectId
        {
            get { return objectid; }
            set { this.RaiseAndSetIfChanged(ref objectid, value); }
        }
        private string objectid = string.Empty;

        /// <summary>
        /// The unique identifier used to operate this device on the DALI line (1 - 64).
        /// </summary>
        public int ShortAddress
        {
            get { return shortAddress; }
            // LiveDaliNetwork looks devices up by this value. Changing it on a device already in a
            // network changes which entry GetOrCreateDevice, AddOrReplaceDevice and RemoveDevice
            // find.
            set { this.RaiseAndSetIfChanged(ref shortAddress, value); }
        }

        /// <summary>
        /// When reconciling (CalculateReconciledData), if the device previously existed in a database and the reconciled value is the same as the database value we set this to true.
        /// For devices with no database counterpart this will always be false.
        /// </summary>
        public bool IsReconciled
        {
            get { return isreconciled; }
            set { this.RaiseAndSetIfChanged(ref isreconciled, value); }
        }

        /// <summary>
        /// A short string detailing the common device types that this device responds as.
        /// </summary>
        public string DeviceType
        {
            get { return devicetype; }
            set { this.RaiseAndSetIfChanged(ref devicetype, value); }
        }
        private string devicetype = string.Empty;

        /// <summary>
        /// Short text string that may be used to name this device. Maximum length is 32 chars.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { this.RaiseAndSetIfChanged(ref name, value); }
        }
        private string name = string.Empty;

        /// <summary>
        /// Descriptive text string. This value will be used when showing the address of this object as a single item, for example when using ToString. Max length is 255 chars.
        /// </summary>
        public string Description
        {
            get { return description; }
            set { this.RaiseAndSetIfChanged(ref description, value); }
        }
        private string description = string.Empty;
        public string Application
        {
            get { return application; }
            set { this.RaiseAndSetIfChanged(ref application, value); }
        }
        private string application = string.Empty;

        /// <summary>
        /// C-Bus group addresses to which this ECG object belongs.
        /// Formerly, the single C-Bus group this DALI device was linked to or -1 when there was no group.
        /// </summary>
        public string CBusGroup
        {
            get { return cbusgroup; }
            set { this.RaiseAndSetIfChanged(ref cbusgroup, value); }
        }
        private string cbusgroup = string.Empty;

        /// <summary>
        /// Whether this device already exists in the database. True if it exists in database, else false. If this value is null, it implies that we do not have access to the database.
        /// </summary>
        public bool? DeviceUsed
        {
            get { return deviceused; }
            set { this.RaiseAndSetIfChanged(ref deviceused, value); }
        }
        private bool? deviceused = null;

        #region General_Failure_Status related parameters
        /// <summary>
        /// True if control gear failure. Always false unless a full scan has been performed.
        /// </summary>
        public bool BrokenControlGearFailure
        {
            get { return brokenControlGearFailure; }
            set { this.RaiseAndSetIfChanged(ref brokenControlGearFailure, value); }
        }
        private bool brokenControlGearFailure = false;

        /// <summary>
        /// True if has lamp failure. Broken if there is a lamp failure or the lamp is 0% on.
        /// </summary>
        public bool BrokenLampFailure
        {
            get { return brokenLampFailure; }
            set { this.RaiseAndSetIfChanged(ref brokenLampFailure, value); }
        }
        private bool brokenLampFailure = false;
        #endregion

        #region General_Emergency related parameters
        /// <summary>
        /// True if control gear failure. Always false unless a full scan has been performed.
        /// </summary>
        public bool BrokenEmergencyControlGearFailure
        {
            get { return brokenEmergencyControlGearFailure; }
            set { this.RaiseAndSetIfChanged(ref brokenEmergencyControlGearFailure, value); }
        }
        private bool brokenEmergencyControlGearFailure = false;

        /// <summary>
        /// True if has emergency battery failure. Always false unless a full scan has been performed.
        /// </summary>
        public bool BrokenEmergencyBatteryFailure
        {
            get { return brokenEmergencyBatteryFailure; }
            set { this.RaiseAndSetIfChanged(ref brokenEmergencyBatteryFailure, value); }
        }
        private bool brokenEmergencyBatteryFailure = false;

        /// <summary>
        /// True if emergency lamp failure. Always false unless a full scan has been performed.
        /// </summary>
        public bool BrokenEmergencyLampFailure
        {
            get { return brokenEmergencyLampFailure; }
            set { this.RaiseAndSetIfChanged(ref brokenEmergencyLampFailure, value); }
        }
        private bool brokenEmergencyLampFailure = false;
        #endregion

        /// <summary>
        /// A calculated property that is true if BrokenControlGearFailure, BrokenLampFailure, BrokenEmergencyControlGearFailure, BrokenEmergencyLampFailure are all false.
        /// </summary>
        public bool IsIdentifiable => isidentifiablehelper?.Value ?? true;

        #region DALI Group membership
        /// <summary>
        /// Whether the group membership data of this device has been successfully read or not.
        /// </summary>
        public bool DaliGroupsRead
        {
            get { return daliGroupsRead; }
            set { this.RaiseAndSetIfChanged(ref daliGroupsRead, value); }
        }
        private bool daliGroupsRead = true;

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 1
        /// </summary>
        public bool DaliGroup1
        {
            get { return daligroup1; }
            set { this.RaiseAndSetIfChanged(ref daligroup1, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 2
        /// </summary>
        public bool DaliGroup2
        {
            get { return daligroup2; }
            set { this.RaiseAndSetIfChanged(ref daligroup2, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 3
        /// </summary>
        public bool DaliGroup3
        {
            get { return daligroup3; }
            set { this.RaiseAndSetIfChanged(ref daligroup3, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 4
        /// </summary>
        public bool DaliGroup4
        {
            get { return daligroup4; }
            set { this.RaiseAndSetIfChanged(ref daligroup4, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 5
        /// </summary>
        public bool DaliGroup5
        {
            get { return daligroup5; }
            set { this.RaiseAndSetIfChanged(ref daligroup5, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 6
        /// </summary>
        public bool DaliGroup6
        {
            get { return daligroup6; }
            set { this.RaiseAndSetIfChanged(ref daligroup6, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 7
        /// </summary>
        public bool DaliGroup7
        {
            get { return daligroup7; }
            set { this.RaiseAndSetIfChanged(ref daligroup7, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 8
        /// </summary>
        public bool DaliGroup8
        {
            get { return daligroup8; }
            set { this.RaiseAndSetIfChanged(ref daligroup8, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 9
        /// </summary>
        public bool DaliGroup9
        {
            get { return daligroup9; }
            set { this.RaiseAndSetIfChanged(ref daligroup9, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 10
        /// </summary>
        public bool DaliGroup10
        {
            get { return daligroup10; }
            set { this.RaiseAndSetIfChanged(ref daligroup10, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 11
        /// </summary>
        public bool DaliGroup11
        {
            get { return daligroup11; }
            set { this.RaiseAndSetIfChanged(ref daligroup11, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 12
        /// </summary>
        public bool DaliGroup12
        {
            get { return daligroup12; }
            set { this.RaiseAndSetIfChanged(ref daligroup12, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 13
        /// </summary>
        public bool DaliGroup13
        {
            get { return daligroup13; }
            set { this.RaiseAndSetIfChanged(ref daligroup13, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 14
        /// </summary>
        public bool DaliGroup14
        {
            get { return daligroup14; }
            set { this.RaiseAndSetIfChanged(ref daligroup14, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 15
        /// </summary>
        public bool DaliGroup15
        {
            get { return daligroup15; }
            set { this.RaiseAndSetIfChanged(ref daligroup15, value); }
        }

        /// <summary>
        /// Whether this ECG is a member of the DALI group with address number 16
        /// </summary>
        public bool DaliGroup16
        {
            get { return daligroup16; }
            set { this.RaiseAndSetIfChanged(ref daligroup16, value); }
        }
        #endregion


        #region Reconciliation flags
        /// <summary>
        /// Whether this device was detected by a previous run of the Quick Scan Process. These are devices that were not scanned with a UUID, so a full rescan is required to distinguish them from each other, or from an existing equivalent item in the project database. This value will be true if 2 devices were defined with the same unique identifier (which should never happen).
        /// </summary>
        public bool IsConflicting
        {
            get { return isconflicting; }
            set { this.RaiseAndSetIfChanged(ref isconflicting, value); }
        }

        /// <summary>
        /// True, if this device does not have the highest LLI in a partial reconciliation in a project, or if it was not returned by a previous Quick Scan Process.
        /// </summary>
        public bool IsMissing
        {
            get { return ismissing; }
            set { this.RaiseAndSetIfChanged(ref ismissing, value); }
        }

        /// <summary>
        /// True if this device has a broken LLI, or if it was detected twice in the same DALI line (based on different unique identifiers, suggesting a cloning process). Idealy, the project would not be allowed to submit to C-Gate if any of the included devices were marked as broken.
        /// </summary>
        public bool IsBroken
        {
            get { return isbroken; }
            set { this.RaiseAndSetIfChanged(ref isbroken, value); }
        }

        /// <summary>
        /// Whether this device data is read while scanning.
        /// </summary>
        public bool IsScanComplete
        {
            get { return isscancomplete; }
            set { this.RaiseAndSetIfChanged(ref isscancomplete, value); }
        }

        /// <summary>
        /// To store the current scan state of the device during the scan.
        /// </summary>
        public DeviceScanStage ScanStage
        {
            get { return scanstage; }
            // Changes here feed LiveDaliNetwork.ScanProgress, which sums every device's stage as
            // an integer.
            set { this.RaiseAndSetIfChanged(ref scanstage, value); }
        }
        #endregion
        #endregion
    }
}
