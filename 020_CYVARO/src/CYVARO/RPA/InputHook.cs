namespace CYVARO.RPA
{
    /// <summary>
    /// The input hook SDK keeps a field of; the SDK never creates or uses one (its hooks are
    /// Gma.UserActivityMonitor's HookManager), so it has no members.
    /// </summary>
    internal class InputHook
    {
    }
}
