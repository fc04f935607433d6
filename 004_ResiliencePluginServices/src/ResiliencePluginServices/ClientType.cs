/*
 * Caller kinds chosen with the --client option; an unset option binds Default (0).
 */
namespace ResiliencePluginServices
{
    public enum ClientType
    {
        Default = 0,
        ZFactory = 1,
        ZBot = 2,
        ZDesktop = 3
    }
}
