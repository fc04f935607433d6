/*
 * Reads appSettings values from the running executable's configuration file, and returns null when
 * a key is missing or a value can't be read as the requested type.
 */
using System.Configuration;
using System.Linq;

namespace CYVARO.RPA.Logging
{
    public static class ConfigurationHelper
    {
        public static string TryReadConfiguration(string key)
        {
            Configuration currentConfiguration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            string[] keys = currentConfiguration.AppSettings.Settings.AllKeys;

            try
            {
            
            // Checking AllKeys first avoids indexing a missing key, which would give a null
            // element and fail on Value.
            return keys.Contains(key) ? currentConfiguration.AppSettings.Settings[key].Value : null;
            }
            catch
            {
                return null;
            }
        }

        public static int? TryReadConfigurationInt(string key)
        {
            // A missing key yields null, which TryParse rejects, so "12" gives 12 while "abc" or
            // an absent key gives null.
            if (int.TryParse(TryReadConfiguration(key), out int value))
            {
                return value;
            }

            return null;
        }
    }
}
