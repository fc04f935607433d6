namespace CYVARO.RPA.Plugin.Mobile.Selector
{
    /// <summary>
    /// A captured mobile element: the fields AndroidSelectorItem builds its selector from.
    /// </summary>
    public class MobileElement
    {
        public string ClassName { get; set; }
        public string Id { get; set; }
        public string ControlType { get; set; }
        public string NthChildIndex { get; set; }
        public string Text { get; set; }
        public string Desc { get; set; }
    }
}
