namespace Keysight.ModularInstruments.M9188.Sfp.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Keysight.ModularInstruments.M9188.Sfp.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string Description
        {
            get
            {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }

        public static string HintForDeveloper
        {
            get
            {
                return ResourceManager.GetString("HintForDeveloper", resourceCulture);
            }
        }

        public static string MenuConfigureSettings1
        {
            get
            {
                return ResourceManager.GetString("MenuConfigureSettings1", resourceCulture);
            }
        }

        public static string MenuConfigureSettings2
        {
            get
            {
                return ResourceManager.GetString("MenuConfigureSettings2", resourceCulture);
            }
        }

        public static string MenuUtilityCalibrationOptions
        {
            get
            {
                return ResourceManager.GetString("MenuUtilityCalibrationOptions", resourceCulture);
            }
        }

        public static string MenuUtilityCoreReplacement
        {
            get
            {
                return ResourceManager.GetString("MenuUtilityCoreReplacement", resourceCulture);
            }
        }

        public static string MenuViewData
        {
            get
            {
                return ResourceManager.GetString("MenuViewData", resourceCulture);
            }
        }
    }
}
