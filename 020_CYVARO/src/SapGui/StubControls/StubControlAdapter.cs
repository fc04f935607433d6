namespace SapGui.StubControls
{
    using qsqe3rnVGO9DLXDnBf;

    /// <summary>
    /// Adds nothing; it takes all behaviour from ControlAdapterBase.
    /// </summary>
    internal class StubControlAdapter : ControlAdapterBase
    {
    }
}
