using System.Configuration;

namespace TelleBex.Utils
{
    /// <summary>
    /// The settings of the program's config file (TelleBex.exe.config, appSettings).
    /// </summary>
    public class ConfigFileHelper
    {
        public string GetValue(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }
    }
}
