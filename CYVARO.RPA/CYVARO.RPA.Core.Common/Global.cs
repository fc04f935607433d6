using System.Diagnostics;

namespace CYVARO.RPA.Core.Common
{
    /// <summary>
    /// Which client this core server runs for.
    /// </summary>
    public enum ClientID
    {
        DEFAULT = 0,
        USER,
        FACTORY
    }

    /// <summary>
    /// Process-wide values of the core server, set by its host.
    /// </summary>
    public static class Global
    {
        public static ClientID Client { get; set; }

        /// <summary>
        /// The client process the saved token (token.json) belongs to; this process by default.
        /// </summary>
        public static int ClientProcessId { get; set; } = Process.GetCurrentProcess().Id;
    }
}
