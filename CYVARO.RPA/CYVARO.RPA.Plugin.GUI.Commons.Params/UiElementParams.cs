namespace CYVARO.RPA.Plugin.GUI.Commons.Params
{
    /// <summary>点击参数: how a node clicks (operateType 0 = simulate) and where (cursorPos, see CursorPos).</summary>
    public class UiElementClickParams
    {
        public int operateType { get; set; }
        public int cursorPos { get; set; }
        /// <summary>UIANode hands it to FlaUI's Click(moveMouse).</summary>
        public bool moveMouse { get; set; }
    }

    /// <summary>悬停参数: the point the cursor is moved to.</summary>
    public class UiElementHoverParams
    {
        public int offsetX { get; set; }
        public int offsetY { get; set; }
        public int cursorPos { get; set; }
        public bool moveMouse { get; set; }
    }
}
