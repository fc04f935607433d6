using System.Diagnostics;

namespace ResiliencePluginServices
{
    /// <summary>
    /// The plugin process's start settings (from its command line, then per package).
    /// </summary>
    public class StartConfigContext
    {
        /// <summary>
        /// The pipe root shared with the core server (022): the parent serves root + its own id,
        /// this process root + its own id.
        /// </summary>
        public const string PipeNameRoot = @"net.pipe://localhost/SZ_ResilienceGrpc/5F924192070C4EC78E782A90049207DF_{0}";

        public ClientType ClientType { get; set; }

        /// <summary>
        /// The parent's process id, or "Host" for none.
        /// </summary>
        public string ParentProcessorPID { get; set; }

        public string PluginLoaderPath { get; set; }

        public bool IsReStart { get; set; }

        public string PackagePath { get; set; }

        public string InstallDirPath { get; set; }

        /// <summary>
        /// How often (ms) the parent process is checked.
        /// </summary>
        public int MonitorTimespan { get; set; } = 1000;

        /// <summary>
        /// The pipe this process serves.
        /// </summary>
        public string PipeName => string.Format(PipeNameRoot, Process.GetCurrentProcess().Id);
    }
}
