namespace IxneNor.CBus.Language {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AppSettings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppSettings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IxneNor.CBus.Language.AppSettings", typeof(AppSettings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Caption_AllowLegacyApplication {
            get {
                return ResourceManager.GetString("Caption.AllowLegacyApplication", resourceCulture);
            }
        }
        
        public static string Caption_AllowUdApplication {
            get {
                return ResourceManager.GetString("Caption.AllowUdApplication", resourceCulture);
            }
        }
        
        public static string Caption_ApplicationLog {
            get {
                return ResourceManager.GetString("Caption.ApplicationLog", resourceCulture);
            }
        }
        
        public static string Caption_Dali_ReconcileMovesShortAddress {
            get {
                return ResourceManager.GetString("Caption.Dali.ReconcileMovesShortAddress", resourceCulture);
            }
        }
        
        public static string Caption_DefaultTemperatureUnit {
            get {
                return ResourceManager.GetString("Caption.DefaultTemperatureUnit", resourceCulture);
            }
        }
        
        public static string Caption_ExtractLog {
            get {
                return ResourceManager.GetString("Caption.ExtractLog", resourceCulture);
            }
        }
        
        public static string Caption_LiveLevels {
            get {
                return ResourceManager.GetString("Caption.LiveLevels", resourceCulture);
            }
        }
        
        public static string Caption_LoggingLevel {
            get {
                return ResourceManager.GetString("Caption.LoggingLevel", resourceCulture);
            }
        }
        
        public static string Caption_RememberLayout {
            get {
                return ResourceManager.GetString("Caption.RememberLayout", resourceCulture);
            }
        }

        public static string Caption_RememberWindowLayout {
            get {
                return ResourceManager.GetString("Caption.RememberWindowLayout", resourceCulture);
            }
        }

        public static string Caption_TagDisplayFormat {
            get {
                return ResourceManager.GetString("Caption.TagDisplayFormat", resourceCulture);
            }
        }
        
        public static string CBusSetting_Preview {
            get {
                return ResourceManager.GetString("CBusSetting.Preview", resourceCulture);
            }
        }
        
        public static string CBusSetting_Preview_Standard {
            get {
                return ResourceManager.GetString("CBusSetting.Preview.Standard", resourceCulture);
            }
        }
        
        public static string CBusSetting_Preview_StandardValue {
            get {
                return ResourceManager.GetString("CBusSetting.Preview.StandardValue", resourceCulture);
            }
        }
        
        public static string CBusSetting_Preview_StandardValueHex {
            get {
                return ResourceManager.GetString("CBusSetting.Preview.StandardValueHex", resourceCulture);
            }
        }
        
        public static string Celsius {
            get {
                return ResourceManager.GetString("Celsius", resourceCulture);
            }
        }
        
        public static string Combo_FifteenDays {
            get {
                return ResourceManager.GetString("Combo.FifteenDays", resourceCulture);
            }
        }
        
        public static string Combo_FiveDays {
            get {
                return ResourceManager.GetString("Combo.FiveDays", resourceCulture);
            }
        }
        
        public static string Combo_FormatTagNameValue {
            get {
                return ResourceManager.GetString("Combo.FormatTagNameValue", resourceCulture);
            }
        }
        
        public static string Combo_FormatTagNameValueHex {
            get {
                return ResourceManager.GetString("Combo.FormatTagNameValueHex", resourceCulture);
            }
        }
        
        public static string Combo_StdTagName {
            get {
                return ResourceManager.GetString("Combo.StdTagName", resourceCulture);
            }
        }
        
        public static string Combo_TenDays {
            get {
                return ResourceManager.GetString("Combo.TenDays", resourceCulture);
            }
        }
        
        public static string Combo_ThirtyDays {
            get {
                return ResourceManager.GetString("Combo.ThirtyDays", resourceCulture);
            }
        }
        
        public static string Combo_TwentyDays {
            get {
                return ResourceManager.GetString("Combo.TwentyDays", resourceCulture);
            }
        }

        public static string Combo_TwentyFiveDays {
            get {
                return ResourceManager.GetString("Combo.TwentyFiveDays", resourceCulture);
            }
        }
        
        public static string Confirmation_CancelCaption {
            get {
                return ResourceManager.GetString("Confirmation.CancelCaption", resourceCulture);
            }
        }
        
        public static string Confirmation_CancelMessage {
            get {
                return ResourceManager.GetString("Confirmation.CancelMessage", resourceCulture);
            }
        }

        public static string Confirmation_ExtractLog {
            get {
                return ResourceManager.GetString("Confirmation.ExtractLog", resourceCulture);
            }
        }
        
        public static string Confirmation_ResetCaption {
            get {
                return ResourceManager.GetString("Confirmation.ResetCaption", resourceCulture);
            }
        }
        
        public static string Confirmation_ResetMessage {
            get {
                return ResourceManager.GetString("Confirmation.ResetMessage", resourceCulture);
            }
        }

        public static string Confirmation_ResetWindowLayout {
            get {
                return ResourceManager.GetString("Confirmation.ResetWindowLayout", resourceCulture);
            }
        }

        public static string Confirmation_ResetWindowLayoutMessage {
            get {
                return ResourceManager.GetString("Confirmation.ResetWindowLayoutMessage", resourceCulture);
            }
        }

        public static string Confirmation_UnsavedCaption {
            get {
                return ResourceManager.GetString("Confirmation.UnsavedCaption", resourceCulture);
            }
        }
        
        public static string Confirmation_UnsavedMessage {
            get {
                return ResourceManager.GetString("Confirmation.UnsavedMessage", resourceCulture);
            }
        }
        
        public static string Fahrenheit {
            get {
                return ResourceManager.GetString("Fahrenheit", resourceCulture);
            }
        }
        
        public static string Header_CBusSettings {
            get {
                return ResourceManager.GetString("Header.CBusSettings", resourceCulture);
            }
        }
        
        public static string Header_CGate {
            get {
                return ResourceManager.GetString("Header.CGate", resourceCulture);
            }
        }
        
        public static string Header_DaliSettings {
            get {
                return ResourceManager.GetString("Header.DaliSettings", resourceCulture);
            }
        }
        
        public static string Header_GeneralSettings {
            get {
                return ResourceManager.GetString("Header.GeneralSettings", resourceCulture);
            }
        }

        public static string Header_Layout {
            get {
                return ResourceManager.GetString("Header.Layout", resourceCulture);
            }
        }

        public static string Header_Logging {
            get {
                return ResourceManager.GetString("Header.Logging", resourceCulture);
            }
        }

        public static string Header_SaveSettings {
            get {
                return ResourceManager.GetString("Header.SaveSettings", resourceCulture);
            }
        }
        
        public static string Info_ApplicationLog {
            get {
                return ResourceManager.GetString("Info.ApplicationLog", resourceCulture);
            }
        }
        
        public static string Info_DefaultTemperatureUnit {
            get {
                return ResourceManager.GetString("Info.DefaultTemperatureUnit", resourceCulture);
            }
        }
        
        public static string Info_FormatTagNameValue {
            get {
                return ResourceManager.GetString("Info.FormatTagNameValue", resourceCulture);
            }
        }
        
        public static string Info_FormatTagNameValueHex {
            get {
                return ResourceManager.GetString("Info.FormatTagNameValueHex", resourceCulture);
            }
        }
        
        public static string Info_LiveLevels {
            get {
                return ResourceManager.GetString("Info.LiveLevels", resourceCulture);
            }
        }
        
        public static string Info_LoggingLevel {
            get {
                return ResourceManager.GetString("Info.LoggingLevel", resourceCulture);
            }
        }

        public static string Info_RememberLayout {
            get {
                return ResourceManager.GetString("Info.RememberLayout", resourceCulture);
            }
        }

        public static string Info_RememberWindowLayout {
            get {
                return ResourceManager.GetString("Info.RememberWindowLayout", resourceCulture);
            }
        }

        public static string Info_StdTagName {
            get {
                return ResourceManager.GetString("Info.StdTagName", resourceCulture);
            }
        }
    }
}
