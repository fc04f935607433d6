namespace CYVARO.RPA.UiCmd
{
    /// <summary>The log texts of the image (CV) node's service calls.</summary>
    internal static class Messages
    {
        /// <summary>Logged before the reply of a vision service that did not answer OK.</summary>
        public const string ServerConnectErrorMessage = "CV服务连接失败：";
    }
}
