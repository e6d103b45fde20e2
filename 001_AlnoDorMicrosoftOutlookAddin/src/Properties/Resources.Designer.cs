namespace _AlnoDor_Microsoft_Outlook_Addin.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("_AlnoDor_Microsoft_Outlook_Addin.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap BusinessPhone {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("BusinessPhone", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap BusinessPhoneMask {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("BusinessPhoneMask", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap HomePhone {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("HomePhone", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap HomePhoneMask {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("HomePhoneMask", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap MobilePhone {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("MobilePhone", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap MobilePhoneMask {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("MobilePhoneMask", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap OtherPhone {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("OtherPhone", resourceCulture)));
            }
        }

        internal static System.Drawing.Bitmap OtherPhoneMask {
            get {
                return ((System.Drawing.Bitmap)(ResourceManager.GetObject("OtherPhoneMask", resourceCulture)));
            }
        }
    }
}
