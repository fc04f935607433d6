namespace Sap.Handlers
{
    /// <summary>
    /// Marks 015's handlers that close a dialog shell (ShellHandler, ContainerHandler: Close). No caller
    /// asks for a handler by this type, so it declares nothing.
    /// </summary>
    public interface IControlAccessor
    {
    }
}
