using System;

namespace CYVARO.RPA.Plugin.Core.Entities
{
    /// <summary>
    /// One request to the Java Access Bridge process over its named pipe (action plus the element's
    /// selector and the action's arguments), and its reply in excuteResult (JMessage JSON).
    /// </summary>
    [Serializable]
    public class JavaMessage
    {
        public string action { get; set; }
        public string selector { get; set; }
        public int offsetX { get; set; }
        public int offsetY { get; set; }
        public int cursorPos { get; set; }
        public int clickType { get; set; }
        public int issimulate { get; set; }
        public int keyType { get; set; }
        public string text { get; set; }
        public int isReplace { get; set; }
        public int selectType { get; set; }
        public string setvalue { get; set; }
        public int check { get; set; }
        public int positionType { get; set; }
        public string snapFilepath { get; set; }
        public bool findOnce { get; set; }
        public string excuteResult { get; set; }
    }
}
