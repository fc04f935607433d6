namespace Sap.Controls
{
    /// <summary>
    /// Marks 020's adapters of the windows and shells that close (the container, dialog and general
    /// shells, the main and modal windows: Close). No caller asks for an adapter by this type, so it
    /// declares nothing.
    /// </summary>
    public interface IBoundsProvider
    {
    }
}
