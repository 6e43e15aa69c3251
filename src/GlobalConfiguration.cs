/*
 * Exposes the machine-wide project settings through one lazily created shared instance, whose
 * constructor opens the global settings. The logon and auto-open properties return a stored value
 * when there is one and otherwise fall back to registry-backed defaults. Their setters write to
 * the settings object, and Save asks it to save.
 */
using Common;
using log4net;

namespace TELLENOR
{
    /// <summary>
    /// Stores global configuration
    /// </summary>
    public class GlobalConfiguration
    {
        

        /// <summary>
        /// This is created on the first read of Instance, and until then Save has nothing to write.
        /// </summary>
        static GlobalConfiguration instance;

        ProjectSettings settings;

        private GlobalConfiguration()
        {
            settings = ProjectSettings.OpenGlobal();
        }

        /// <summary>
        /// A path to a directory where temporary files are stored
        /// </summary>
        public ProjectProperty<string> WorkspaceDirectory
        {
            get
            {
                return settings.WorkspaceDirectory;
            }
        }


        /// <summary>
        /// Determines whether to automatically reopen the last opened project on application start up
        /// </summary>
        public bool AutoOpenLastProject
        {
            get
            {
                var val = settings.AutoOpenLastProject.Get();
                if (val != null)
                {
                    return (bool)val;
                }
                else
                {
                    // With no stored value, this reads the registry string instead. A missing key
                    // becomes "False", and any text other than True or False, in any letter case,
                    // makes bool.Parse throw.
                    return bool.Parse((string)RegistrySettingsProvider.GetKeyValue("StartupSettings", "ProductionOpenLastProject", RegistrySettingsProvider.SettingsLevel.MachineOrUser) ?? "False");
                }

            }
            set
            {
                settings.AutoOpenLastProject.Set(value);
            }
        }


        public LogonWays LogonWays
        {
            get
            {
                var val = settings.LoginMode.Get();
                // A stored value wins. Otherwise the logon way comes from the encrypted registry
                // value through SecurityConfiguration, which defaults to Application when that
                // value is absent.
                if (val != null)
                {
                    return (LogonWays)val;
                }

                else return SecurityConfiguration.GetLogonWay();
            }

            set
            {
                settings.LoginMode.Set(value);
            }
        }

        /// <summary>
        /// Retrieves singleton instance
        /// </summary>
        public static GlobalConfiguration Instance
        {
            get
            {

                if (instance == null)
                {
                    instance = new GlobalConfiguration();

                }
                return instance;
            }
        }


        /// <summary>
        /// Save changes in global settings
        /// </summary>
        public static void Save()
        {
            
            // Saving is skipped when Instance was never read, because no settings were opened or
            // changed.
            if (instance == null)
            {
                return;
            }
            
            instance.settings.Save();

            
        }

        /// <summary>
        /// Returns inner configurations
        /// </summary>
        public ProjectSettings Settings
        {
            get { return settings; }
        }
    }
}
