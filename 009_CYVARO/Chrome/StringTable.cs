// Stand-in for the obfuscator's string table that 009's GuiOperator reads (StringTable.Get(n)): it
// decodes nothing and gives back the number it was asked for, as text.
namespace LookupStrings
{
    internal static class StringTable
    {
        public static string Get(int id) => id.ToString();
    }
}
