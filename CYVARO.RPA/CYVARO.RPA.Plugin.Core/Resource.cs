namespace CYVARO.RPA.Plugin.Core
{
    /// <summary>
    /// Names of the resources the plugin core loads from its assembly. _013 is the language XML
    /// TargrtXmlHelper reads; the assembly holds no such resource, so the stream is not found and
    /// the helper gives back the code it was asked for.
    /// </summary>
    internal static class Resource
    {
        internal const string _013 = "CYVARO.RPA.Plugin.Core.013.xml";
    }
}
