// Stand-in for CefSharp's Cef, CefSettingsBase, CefCustomScheme and FolderSchemeHandlerFactory
// (CefSharp, not served): keeps the settings and the custom schemes, and reads a scheme's pages
// from its folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CefSharp
{
    public static class Cef
    {
        public static bool IsInitialized { get; private set; }

        public static CefSettingsBase Settings { get; private set; }

        public static bool Initialize(CefSettingsBase settings)
        {
            // A second call here just replaces the settings. CefSharp allows only one Initialize
            // per process.
            Settings = settings;
            IsInitialized = true;
            return true;
        }

        /// <summary>The factory registered for the scheme and domain of the address, or null.</summary>
        public static ISchemeHandlerFactory FindSchemeHandler(Uri address)
        {
            return Settings?.CefCustomSchemes.FirstOrDefault(s =>
                string.Equals(s.SchemeName, address.Scheme, StringComparison.OrdinalIgnoreCase) &&
                (string.IsNullOrEmpty(s.DomainName) || string.Equals(s.DomainName, address.Host, StringComparison.OrdinalIgnoreCase)))?.SchemeHandlerFactory;
        }
    }

    public abstract class CefSettingsBase
    {
        public string Locale { get; set; }

        public IDictionary<string, string> CefCommandLineArgs { get; } = new Dictionary<string, string>();

        public List<CefCustomScheme> CefCustomSchemes { get; } = new List<CefCustomScheme>();

        public void RegisterScheme(CefCustomScheme scheme)
        {
            CefCustomSchemes.Add(scheme);
        }

        public void DisableGpuAcceleration()
        {
            CefCommandLineArgs["disable-gpu"] = "1";
        }
    }

    public class CefCustomScheme
    {
        public string SchemeName { get; set; }

        public string DomainName { get; set; }

        public ISchemeHandlerFactory SchemeHandlerFactory { get; set; }
    }

    public interface ISchemeHandlerFactory
    {
        /// <summary>The page text for the address, or null when there is none.</summary>
        string Read(Uri address);
    }
}

namespace CefSharp.SchemeHandler
{
    public class FolderSchemeHandlerFactory : ISchemeHandlerFactory
    {
        private readonly string _rootFolder;
        private readonly string _hostName;
        private readonly string _defaultPage;

        /// <summary>
        /// schemeName is ignored here. CefSharp's factory turns away other schemes when one is
        /// given.
        /// </summary>
        public FolderSchemeHandlerFactory(string rootFolder, string schemeName = null, string hostName = null, string defaultPage = "index.html")
        {
            _rootFolder = Path.GetFullPath(rootFolder);
            _hostName = hostName;
            _defaultPage = defaultPage;
        }

        public string Read(Uri address)
        {
            if (!string.IsNullOrEmpty(_hostName) && !string.Equals(_hostName, address.Host, StringComparison.OrdinalIgnoreCase))
                return null;
            var relative = Uri.UnescapeDataString(address.AbsolutePath).TrimStart('/');
            if (relative.Length == 0 || relative.EndsWith("/"))
                relative += _defaultPage;
            var file = Path.GetFullPath(Path.Combine(_rootFolder, relative));
            if (!file.StartsWith(_rootFolder, StringComparison.Ordinal) || !File.Exists(file))
                return null;
            return File.ReadAllText(file);
        }
    }
}
