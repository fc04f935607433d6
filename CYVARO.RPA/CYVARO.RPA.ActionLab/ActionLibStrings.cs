namespace CYVARO.RPA.ActionLab
{
    /// <summary>
    /// The texts 020's Chrome driver (BrowserAutomation.BrowserController) builds commands from:
    /// Chrome's start line, the script call it makes on a page, the scroll keys, the window title.
    /// </summary>
    internal static class ActionLibStrings
    {
        /// <summary>The mode SDK passes to acquire a tab by its address ("title" otherwise).</summary>
        public const string WindowUrl = "Url";
        public const string CmdRunPath = "cmd.exe";
        /// <summary>Chrome's program name, cut off its install path to give the folder.</summary>
        public const string ExeNameArg = "chrome.exe";
        /// <summary>What follows the address on Chrome's start line.</summary>
        public const string ExeNameArg2 = "";
        /// <summary>Chrome's window title after the page title.</summary>
        public const string MethodsWindowName = " - Google Chrome";
        public const string ScrollX = "scrollX";
        public const string ScrollY = "scrollY";
        public const string ScrollXJs = "scrollLeft";
        public const string ScrollYJs = "scrollTop";
        /// <summary>A call of the function BrowserConstants.AddScript defines, with the arguments between Exejs2 and Exeargum3.</summary>
        public const string Exejs2 = "_rpa_callback_function(";
        public const string Exeargum = ",";
        public const string Exeargum2 = "',";
        public const string Exeargum3 = ");";
    }
}
