using System.Collections.Concurrent;

namespace CYVARO.RPA.Plugin.ZExplorer
{
    /// <summary>The browsers the plugin has attached to, by process id (ZExplorer.CreateInstance).</summary>
    public class RPAConcurrentDictionary<TKey, TValue> : ConcurrentDictionary<TKey, TValue>
    {
    }
}
