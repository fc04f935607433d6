namespace CYVARO.RPA.Plugin.Core.Messager
{
    /// <summary>
    /// Where a plugin's message goes: the engine or the object factory.
    /// </summary>
    public enum TerminalType
    {
        Engine,
        ObjectFactory
    }
}
