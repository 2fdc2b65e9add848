namespace IxneNor.CBus.Language {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Library {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Library() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IxneNor.CBus.Language.Library", typeof(Library).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AddMultiple_Address {
            get {
                return ResourceManager.GetString("AddMultiple.Address", resourceCulture);
            }
        }
        
        public static string AddMultiple_CatalogueNumber {
            get {
                return ResourceManager.GetString("AddMultiple.CatalogueNumber", resourceCulture);
            }
        }
        
        public static string AddMultiple_Default_Devicelist {
            get {
                return ResourceManager.GetString("AddMultiple.Default.Devicelist", resourceCulture);
            }
        }
        
        public static string AddMultiple_Description {
            get {
                return ResourceManager.GetString("AddMultiple.Description", resourceCulture);
            }
        }
        
        public static string AddMultiple_Device {
            get {
                return ResourceManager.GetString("AddMultiple.Device", resourceCulture);
            }
        }
        
        public static string AddMultiple_DeviceList {
            get {
                return ResourceManager.GetString("AddMultiple.DeviceList", resourceCulture);
            }
        }
        
        public static string AddMultiple_FirmwareVersion {
            get {
                return ResourceManager.GetString("AddMultiple.FirmwareVersion", resourceCulture);
            }
        }
        
        public static string AddMultiple_Information_Caption_Max_devices_exceeded {
            get {
                return ResourceManager.GetString("AddMultiple.Information.Caption.Max.devices.exceeded", resourceCulture);
            }
        }
        
        public static string AddMultiple_Information_Message_Max_devices_exceeded {
            get {
                return ResourceManager.GetString("AddMultiple.Information.Message.Max.devices.exceeded", resourceCulture);
            }
        }
        
        public static string AddMultiple_Library {
            get {
                return ResourceManager.GetString("AddMultiple.Library", resourceCulture);
            }
        }
        
        public static string AddMultiple_Location {
            get {
                return ResourceManager.GetString("AddMultiple.Location", resourceCulture);
            }
        }
        
        public static string AddMultiple_MaxTotalDevices {
            get {
                return ResourceManager.GetString("AddMultiple.MaxTotalDevices", resourceCulture);
            }
        }
        
        public static string AddMultiple_No_Available_Address {
            get {
                return ResourceManager.GetString("AddMultiple.No.Available.Address", resourceCulture);
            }
        }
        
        public static string AddMultiple_ObjectId_RangeMessage {
            get {
                return ResourceManager.GetString("AddMultiple.ObjectId.RangeMessage", resourceCulture);
            }
        }
        
        public static string AddMultiple_Quantity_Add_Select {
            get {
                return ResourceManager.GetString("AddMultiple.Quantity.Add.Select", resourceCulture);
            }
        }
        
        public static string AddMultiple_QuantitytoAdd {
            get {
                return ResourceManager.GetString("AddMultiple.QuantitytoAdd", resourceCulture);
            }
        }
        
        public static string AddMultiple_SearchDevices {
            get {
                return ResourceManager.GetString("AddMultiple.SearchDevices", resourceCulture);
            }
        }

        public static string AddMultiple_ShortAddress_RangeMessage
        {
            get {
                return ResourceManager.GetString("AddMultiple.ShortAddress.RangeMessage", resourceCulture);
            }
        }

        public static string AddMultiple_UnitAddress_RangeMessage
        {
            get
            {
                return ResourceManager.GetString("AddMultiple.UnitAddress.RangeMessage", resourceCulture);
            }
        }

        public static string AddMultiple_TagName {
            get {
                return ResourceManager.GetString("AddMultiple.TagName", resourceCulture);
            }
        }
        
        public static string AddMultiple_TotalC_BusDevices {
            get {
                return ResourceManager.GetString("AddMultiple.TotalC-BusDevices", resourceCulture);
            }
        }
        
        public static string AddMultiple_TotalDaliDevices {
            get {
                return ResourceManager.GetString("AddMultiple.TotalDaliDevices", resourceCulture);
            }
        }
        
        public static string AddMultiple_UnitType {
            get {
                return ResourceManager.GetString("AddMultiple.UnitType", resourceCulture);
            }
        }
        
        public static string Error_DeviceCatalogEmpty {
            get {
                return ResourceManager.GetString("Error.DeviceCatalogEmpty", resourceCulture);
            }
        }
        
        public static string Error_SelectDeviceEmpty {
            get {
                return ResourceManager.GetString("Error.SelectDeviceEmpty", resourceCulture);
            }
        }
        
        public static string FilteredResult {
            get {
                return ResourceManager.GetString("FilteredResult", resourceCulture);
            }
        }
        
        public static string Header_CatalogNumber {
            get {
                return ResourceManager.GetString("Header.CatalogNumber", resourceCulture);
            }
        }
        
        public static string Header_Category {
            get {
                return ResourceManager.GetString("Header.Category", resourceCulture);
            }
        }
        
        public static string Header_Description {
            get {
                return ResourceManager.GetString("Header.Description", resourceCulture);
            }
        }
        
        public static string Header_Filters {
            get {
                return ResourceManager.GetString("Header.Filters", resourceCulture);
            }
        }
        
        public static string Header_Title {
            get {
                return ResourceManager.GetString("Header.Title", resourceCulture);
            }
        }
        
        public static string Header_UnitType {
            get {
                return ResourceManager.GetString("Header.UnitType", resourceCulture);
            }
        }

        public static string NoResults
        {
            get
            {
                return ResourceManager.GetString("NoResults", resourceCulture);
            }
        }

        public static string ShowResultsCount {
            get {
                return ResourceManager.GetString("ShowResultsCount", resourceCulture);
            }
        }
    }
}
