namespace ObroLor {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Common {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Common() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("ObroLor.Common", typeof(Common).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string lbl_Progress_Downloading {
            get {
                return ResourceManager.GetString("lbl_Progress_Downloading", resourceCulture);
            }
        }
        
        internal static string lbl_Progress_Initializing {
            get {
                return ResourceManager.GetString("lbl_Progress_Initializing", resourceCulture);
            }
        }
        
        internal static string lblProgress_Installing {
            get {
                return ResourceManager.GetString("lblProgress_Installing", resourceCulture);
            }
        }
        
        internal static string windgarleTro_WindowTitle {
            get {
                return ResourceManager.GetString("windgarleTro_WindowTitle", resourceCulture);
            }
        }
        
        internal static string btnCancel_DefaultText {
            get {
                return ResourceManager.GetString("btnCancel_DefaultText", resourceCulture);
            }
        }
        
        internal static string btnAgree_DefaultText {
            get {
                return ResourceManager.GetString("btnAgree_DefaultText", resourceCulture);
            }
        }
        
        internal static string btnFinish {
            get {
                return ResourceManager.GetString("btnFinish", resourceCulture);
            }
        }
        
        internal static string lblFinished_Successfully {
            get {
                return ResourceManager.GetString("lblFinished_Successfully", resourceCulture);
            }
        }
        
        internal static string toolTip_BtnOptions {
            get {
                return ResourceManager.GetString("toolTip_BtnOptions", resourceCulture);
            }
        }
        
        internal static string toolTip_BtnOptions_AsBack {
            get {
                return ResourceManager.GetString("toolTip_BtnOptions_AsBack", resourceCulture);
            }
        }
        
        internal static string btnBrowse {
            get {
                return ResourceManager.GetString("btnBrowse", resourceCulture);
            }
        }
    }
}
