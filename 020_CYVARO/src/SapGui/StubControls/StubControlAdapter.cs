/*
 * Declares an adapter that inherits every member of ControlAdapterBase unchanged.
 */
namespace SapGui.StubControls
{
    using Sap.Controls;

    internal class StubControlAdapter : ControlAdapterBase
    {
    }
}
