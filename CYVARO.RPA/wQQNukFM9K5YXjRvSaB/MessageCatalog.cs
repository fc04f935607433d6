// Stand-in for 015's obfuscator string table wQQNukFM9K5YXjRvSaB.MessageCatalog (its encoded strings are
// not in the repository): it decodes nothing and gives back the number it was asked for, as text.
namespace wQQNukFM9K5YXjRvSaB
{
    public static class MessageCatalog
    {
        public static string O7OFVAraEW(int id) => id.ToString();
    }
}
