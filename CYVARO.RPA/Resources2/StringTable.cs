// Stand-in for the obfuscator's string table Resources2.StringTable (its encoded strings are not in the
// repository): it decodes nothing and gives back the number it was asked for, as text.
namespace Resources2
{
    public static class StringTable
    {
        public static string GetString(int id) => id.ToString();

        public static string twngEIxItv(int id) => id.ToString();
    }
}
