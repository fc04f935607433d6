namespace CYVARO.RPA.SAP
{
    /// <summary>
    /// What an adapter acts on: the session (a GuiSession), the control's id in it (path), and the text
    /// or command-field open state Perform sets.
    /// </summary>
    public class ApplicationContext
    {
        public object session;
        public string path;
        public string text;
        public bool opened;
    }
}
