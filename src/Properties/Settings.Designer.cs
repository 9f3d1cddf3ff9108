namespace EvdeLix.Properties {
    
    /// <summary>
    ///   The user settings that persist between runs (generated from Settings.settings).
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public global::System.String ApplicationVersion {
            get {
                return ((global::System.String)(this["ApplicationVersion"]));
            }
            set {
                this["ApplicationVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("100, 100")]
        public global::System.Drawing.Point mainPos {
            get {
                return ((global::System.Drawing.Point)(this["mainPos"]));
            }
            set {
                this["mainPos"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000, 800")]
        public global::System.Drawing.Size mainSize {
            get {
                return ((global::System.Drawing.Size)(this["mainSize"]));
            }
            set {
                this["mainSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public global::System.Int32 pic0Channel {
            get {
                return ((global::System.Int32)(this["pic0Channel"]));
            }
            set {
                this["pic0Channel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public global::System.Int32 pic1Channel {
            get {
                return ((global::System.Int32)(this["pic1Channel"]));
            }
            set {
                this["pic1Channel"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public global::System.Boolean pic0Mirror {
            get {
                return ((global::System.Boolean)(this["pic0Mirror"]));
            }
            set {
                this["pic0Mirror"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public global::System.Boolean pic1Mirror {
            get {
                return ((global::System.Boolean)(this["pic1Mirror"]));
            }
            set {
                this["pic1Mirror"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public global::System.Boolean pic0ColorMapAuto {
            get {
                return ((global::System.Boolean)(this["pic0ColorMapAuto"]));
            }
            set {
                this["pic0ColorMapAuto"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public global::System.Boolean pic1ColorMapAuto {
            get {
                return ((global::System.Boolean)(this["pic1ColorMapAuto"]));
            }
            set {
                this["pic1ColorMapAuto"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public global::System.Boolean pic0ColorMapSmooth {
            get {
                return ((global::System.Boolean)(this["pic0ColorMapSmooth"]));
            }
            set {
                this["pic0ColorMapSmooth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public global::System.Boolean pic1ColorMapSmooth {
            get {
                return ((global::System.Boolean)(this["pic1ColorMapSmooth"]));
            }
            set {
                this["pic1ColorMapSmooth"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public global::System.String pic0ColorMapMin {
            get {
                return ((global::System.String)(this["pic0ColorMapMin"]));
            }
            set {
                this["pic0ColorMapMin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("65535")]
        public global::System.String pic0ColorMapMax {
            get {
                return ((global::System.String)(this["pic0ColorMapMax"]));
            }
            set {
                this["pic0ColorMapMax"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public global::System.String pic1ColorMapMin {
            get {
                return ((global::System.String)(this["pic1ColorMapMin"]));
            }
            set {
                this["pic1ColorMapMin"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("65535")]
        public global::System.String pic1ColorMapMax {
            get {
                return ((global::System.String)(this["pic1ColorMapMax"]));
            }
            set {
                this["pic1ColorMapMax"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public global::System.String customRegAddr0 {
            get {
                return ((global::System.String)(this["customRegAddr0"]));
            }
            set {
                this["customRegAddr0"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public global::System.String customRegAddr1 {
            get {
                return ((global::System.String)(this["customRegAddr1"]));
            }
            set {
                this["customRegAddr1"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public global::System.String customRegAddr2 {
            get {
                return ((global::System.String)(this["customRegAddr2"]));
            }
            set {
                this["customRegAddr2"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public global::System.String customRegAddr3 {
            get {
                return ((global::System.String)(this["customRegAddr3"]));
            }
            set {
                this["customRegAddr3"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public global::System.String statsWindowWidth {
            get {
                return ((global::System.String)(this["statsWindowWidth"]));
            }
            set {
                this["statsWindowWidth"] = value;
            }
        }
    }
}
