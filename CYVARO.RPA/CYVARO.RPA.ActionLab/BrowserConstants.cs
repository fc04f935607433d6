namespace CYVARO.RPA.ActionLab
{
    /// <summary>
    /// The pipe 020's BrowserPlugin.NamedPipeBrowserConnection opens to Chrome's extension host
    /// (PrefixPlugin + SuffixPlugin of the browser's process id, on this machine) and the page
    /// script the Chrome driver defines before it calls it.
    /// </summary>
    internal static class BrowserConstants
    {
        public const string PrefixPlugin = "CYVARO_RPA_ChromePlugin_";
        public const string SuffixPlugin = "{0}";
        /// <summary>The pipe server: this machine.</summary>
        public const string PipeClientName = ".";
        public const string PipeErrorLog = "Browser pipe error: ";
        public const string PipeConnectionCly = "Browser pipe connected";
        /// <summary>Defines the page function the script code is ({0}).</summary>
        public const string AddScript = "window._rpa_callback_function={0};";
        public const string Exejs = "_rpa_callback_function();";
        /// <summary>Between the program and its arguments on a command line.</summary>
        public const string MathStr = " ";
    }
}
