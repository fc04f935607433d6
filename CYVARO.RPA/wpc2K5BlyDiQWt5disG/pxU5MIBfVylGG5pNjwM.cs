// Stand-in for the obfuscator's string table that 020's IEBrowser reads under this name (the same
// method name as Resources2.StringTable): it decodes nothing and gives back the number, as text.
namespace wpc2K5BlyDiQWt5disG
{
    public static class pxU5MIBfVylGG5pNjwM
    {
        public static string twngEIxItv(int id) => Resources2.StringTable.twngEIxItv(id);
    }
}
