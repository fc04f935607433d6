namespace CYVARO.RPA.Plugin.Chrome
{
    /// <summary>
    /// Chrome's native-messaging host: its process, whose id ends its pipe's name (ClientName + pid),
    /// served as the plugin service under PipeConfig's base address and as a raw pipe.
    /// </summary>
    internal static class Service
    {
        public const string HostName = "CYVARO.RPA.NativeMessagingHostChrome";
        public const string ClientName = HostName + "_";
    }
}
