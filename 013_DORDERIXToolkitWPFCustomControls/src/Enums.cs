/*
 * Option enums for the controls: ButtonType types ButtonEx.ButtonType and WindowTypeEnum types
 * WindowEx.WindowType, and both default to Normal.
 */
namespace DORDERIX.Toolkit.WPF.CustomControls
{
    public enum ButtonType
    {
        Normal,
        Confirm,
        Cancel,
        Icon,
        IconWithHoverColor
    }

    public enum OpenFileType
    {
        File,
        Folder
    }

    public enum TextBlockType
    {
        Normal,
        Bold,
        Light
    }

    public enum WindowTypeEnum
    {
        MainWindow,
        Normal
    }
}
