using System.Runtime.CompilerServices;

namespace CYVARO.RPA.Core.Log
{
    public static class RpaLogUtils
    {
        /// <summary>
        /// The name of the calling member.
        /// </summary>
        public static string GetMemberName([CallerMemberName] string memberName = "")
        {
            return memberName;
        }

        /// <summary>
        /// The source file of the caller.
        /// </summary>
        public static string GetSourceFilePath([CallerFilePath] string sourceFilePath = "")
        {
            return sourceFilePath;
        }
    }
}
