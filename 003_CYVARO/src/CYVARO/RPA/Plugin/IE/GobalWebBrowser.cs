using Accessibility;
using System.Runtime.CompilerServices;
using StringTables;
using AppStartup;

namespace CYVARO.RPA.Plugin.IE
{
    /// <summary>
    /// These flags are process-wide statics with no locking, so every instance shares the same
    /// values.
    /// </summary>
    public class GobalWebBrowser
    {
        public static bool gbMove;
        public static bool gbRelative;
        public static bool gbSystemMessage;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GobalWebBrowser()
        {
            Bootstrap.fvo8Aexz0GUbX();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static GobalWebBrowser()
        {
            Bootstrap.fvo8Aexz0GUbX();
            // Defaults: movement on, relative positioning and system messages off.
            gbMove = true;
            gbRelative = false;
            gbSystemMessage = false;
        }
    }
}
