
namespace CYVARO.RPA.Plugin.Windows
{
    /// <summary>
    /// The other half of WinSelectorItemProperty: its texts come from the obfuscator's string table
    /// (Resources2.StringTable's stand-in gives back each number as text).
    /// </summary>
    public partial class WinSelectorItemProperty
    {
        private static string GetString(int id) => Resources2.StringTable.GetString(id);
    }
}
