// Stand-in for the obfuscator's string table that 003 reads (StringTable.zYTdN8Vcov(n)): it decodes
// nothing and gives back the number it was asked for, as text.
namespace StringTables
{
    public static class StringTable
    {
        public static string zYTdN8Vcov(int id) => id.ToString();
    }
}
