// Stand-in for the obfuscator's start-up hook that 003's constructors call first: with no encoded
// runtime to prepare, it does nothing.
namespace AppStartup
{
    public static class Bootstrap
    {
        public static void fvo8Aexz0GUbX()
        {
        }
    }
}
