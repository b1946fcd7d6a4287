namespace GarleTro.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>
        ///   Another address for the install API; empty keeps the code's own.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InstallApiUrl {
            get {
                return ((string)(this["InstallApiUrl"]));
            }
            set {
                this["InstallApiUrl"] = value;
            }
        }
        
        /// <summary>
        ///   Another address for the analytics counters; empty keeps the code's own.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AnalyticsUrl {
            get {
                return ((string)(this["AnalyticsUrl"]));
            }
            set {
                this["AnalyticsUrl"] = value;
            }
        }
        
        /// <summary>
        ///   Another address for the queued analytics counters; empty keeps the code's own.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AnalyticsNewUrl {
            get {
                return ((string)(this["AnalyticsNewUrl"]));
            }
            set {
                this["AnalyticsNewUrl"] = value;
            }
        }
        
        /// <summary>
        ///   Another address for tracking; empty keeps the code's own.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TrackingUrl {
            get {
                return ((string)(this["TrackingUrl"]));
            }
            set {
                this["TrackingUrl"] = value;
            }
        }
        
        /// <summary>
        ///   Another address for the Google Analytics endpoint; empty keeps the code's own.
        /// </summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string GoogleAnalyticsUrl {
            get {
                return ((string)(this["GoogleAnalyticsUrl"]));
            }
            set {
                this["GoogleAnalyticsUrl"] = value;
            }
        }
    }
}
