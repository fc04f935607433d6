namespace CYVARO.RPA.Plugin.SAP
{
    /// <summary>
    /// What a handler acts on: the session (a GuiSession), the control's id in it (path) and, for the
    /// command field, the open state to set.
    /// </summary>
    public class ApplicationContext
    {
        public object session;
        public string path;
        public bool opened;
    }
}
