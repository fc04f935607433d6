// Stand-in for the obfuscator's runtime start-up hook that 020's ResourceConfigLoader calls first:
// with no encoded runtime to prepare, it does nothing.
namespace Runtime2
{
    public static class RuntimeInitializer
    {
        public static void aJYdW5UzramTN()
        {
        }
    }
}
