using System;
using System.Configuration;

namespace TorroVo.Config
{

    /// <summary>
    /// Singleton class holding application configuration. 
    /// This singleton wrapper simplify configuration access and usage.
    /// It also centralizes read/write calls which could pottentialy be accessed
    /// concurrently from different application threads and require locking
    /// for proper synchronization.This class is implementing thread - safe singleton.
    /// </summary>
    sealed class AppConfig
    {
        private static NLog.Logger log = NLog.LogManager.GetCurrentClassLogger();
        private static volatile AppConfig _instance = null;
        private static object _syncRoot = new object();

        /// <summary>
        /// Configuration file instance loaded from application *.config file
        /// </summary>
        private System.Configuration.Configuration _configuration;
        private SystemConfig _systemConfig;

        /// <summary>
        /// Contains raw configuration data accessible from applicatio code
        /// </summary>
        public SystemConfig SystemConfig { get { return _systemConfig; } }


        /// <summary>
        /// Private constructor. Reads application configuration.
        /// </summary>
        private AppConfig()
        {
            Refresh();
        }

        /// <summary>
        /// Reloads configuration values
        /// </summary>
        public void Refresh()
        {
            _configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            string sectionName = null;
            try
            {
                sectionName = "System";
                _systemConfig = (SystemConfig)_configuration.GetSection(sectionName);
                if (_systemConfig == null)
                {
                    throw new ConfigurationErrorsException("Null configuration section: " + sectionName);
                }

                _systemConfig.LogValues();
            }
            catch (Exception ex)
            {
                log.Fatal(ex, "Error getting configuration section: '{0}'", sectionName);
                throw;
            }
        }

        /// <summary>
        /// Singleton instance of the configuration
        /// </summary>
        public static AppConfig Instance
        {
            get
            {
                // Double-checked locking
                // https://msdn.microsoft.com/en-us/library/ff650316.aspx
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            try
                            {
                                _instance = new AppConfig();
                            }
                            catch (Exception ex)
                            {
                                log.Fatal(ex, "Configuration error");
                                throw;
                            }
                        }
                    }
                }

                return _instance;
            }
        }

        public void Save()
        {
            try
            {
                // Modified, not Minimal: under Mono a Minimal save leaves a value that was set back
                // to its default unchanged in the file.
                _configuration.Save(ConfigurationSaveMode.Modified);
                log.Info("Saving new configuration settings");

                Refresh();
            }
            catch (Exception ex)
            {
                log.Error(ex, "Configuration save error");
                throw;
            }
        }
    }
}
