namespace CYVARO.RPA.Plugin.Core.PluginBase
{
    /// <summary>
    /// 插件配置基类 of a plugin's settings class T (MatchConfig, JavaCaptureConfig). Those keep
    /// their constructor private for it; no code reads or saves a configuration through it yet.
    /// </summary>
    public abstract class ConfigurationBase<T>
    {
    }

    /// <summary>节点匹配根目录 (MatchConfig.MatchRootMode); the code names no value.</summary>
    public enum RootNodeMode
    {
    }

    /// <summary>Java 拾取方式 (JavaCaptureConfig); the code names no value.</summary>
    public enum JavaCaptureModeType
    {
    }
}
