using System.Drawing;

namespace CYVARO.ZExplorer.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// The stock Windows application icon, taken from SystemIcons rather than loaded from a
        /// file.
        /// </summary>
        internal static Icon DefaultIcon => SystemIcons.Application;
    }
}
