// Stand-in for sapfewse.dll, the interop assembly of SAP GUI for Windows' scripting API (sapfewse.ocx):
// the interfaces and members 015's and 020's SAP code call. They are COM interfaces: the objects behind
// them come from SAP GUI's scripting engine, which the code reaches through the Running Object Table
// (Interop.SapROTWr) on a Windows machine running SAP GUI; there is no such engine here. The types keep
// the API's inheritance where the code's type tests depend on it (a C-text field and a password field are
// text fields, the main and modal windows are frame windows, a grid view is a shell).
using System.Collections;

namespace sapfewse
{
    /// <summary>Every scripting object: its type name ("GuiButton" ...), name and parent.</summary>
    public interface GuiComponent
    {
        string Name { get; }
        string Type { get; }
        object Parent { get; }
    }

    /// <summary>A visible component: screen position and size in pixels, text and focus.</summary>
    public interface GuiVComponent : GuiComponent
    {
        int ScreenLeft { get; }
        int ScreenTop { get; }
        int Width { get; }
        int Height { get; }
        string Text { get; set; }
        void SetFocus();
    }

    /// <summary>A collection of values (ids, column names, combo box entries).</summary>
    public interface GuiCollection : IEnumerable
    {
        int Count { get; }
        object ElementAt(int Index);
    }

    /// <summary>A collection of components (connections, sessions).</summary>
    public interface GuiComponentCollection : IEnumerable
    {
        int Count { get; }
        GuiComponent ElementAt(int Index);
        GuiComponent Item(object Index);
    }

    /// <summary>The scripting engine.</summary>
    public interface GuiApplication : GuiComponent
    {
        GuiComponentCollection Connections { get; }
    }

    /// <summary>A connection to an SAP system.</summary>
    public interface GuiConnection : GuiComponent
    {
        bool DisabledByServer { get; }
        GuiComponentCollection Sessions { get; }
    }

    /// <summary>A session: finds its components by id, or the ids of those at a screen point.</summary>
    public interface GuiSession : GuiComponent
    {
        GuiComponent FindById(string Id, object Raise = null);
        GuiCollection FindByPosition(int X, int Y, object Raise = null);
    }

    public interface GuiFrameWindow : GuiVComponent
    {
        void Close();
    }

    public interface GuiMainWindow : GuiFrameWindow
    {
        bool StatusbarVisible { get; set; }
        bool ButtonbarVisible { get; set; }
        bool TitlebarVisible { get; set; }
    }

    public interface GuiModalWindow : GuiFrameWindow
    {
    }

    public interface GuiButton : GuiVComponent
    {
        void Press();
    }

    public interface GuiCheckBox : GuiVComponent
    {
        bool Selected { get; set; }
    }

    public interface GuiRadioButton : GuiVComponent
    {
        bool Selected { get; set; }
    }

    public interface GuiComboBoxEntry
    {
        string Value { get; }
        int Pos { get; }
    }

    public interface GuiComboBox : GuiVComponent
    {
        /// <summary>The selected entry's value (setting it selects that entry).</summary>
        string Value { get; set; }
        GuiComboBoxEntry CurListBoxEntry { get; }
        GuiCollection Entries { get; }
    }

    public interface GuiTextField : GuiVComponent
    {
    }

    public interface GuiCTextField : GuiTextField
    {
    }

    public interface GuiPasswordField : GuiTextField
    {
    }

    public interface GuiOkCodeField : GuiVComponent
    {
        bool Opened { get; set; }
    }

    public interface GuiLabel : GuiVComponent
    {
    }

    public interface GuiBox : GuiVComponent
    {
    }

    public interface GuiTab : GuiVComponent
    {
    }

    public interface GuiTabStrip : GuiVComponent
    {
    }

    public interface GuiTitlebar : GuiVComponent
    {
    }

    public interface GuiToolbar : GuiVComponent
    {
    }

    public interface GuiStatusbar : GuiVComponent
    {
    }

    public interface GuiUserArea : GuiVComponent
    {
    }

    public interface GuiMenu : GuiVComponent
    {
    }

    public interface GuiMenubar : GuiVComponent
    {
    }

    public interface GuiContextMenu : GuiVComponent
    {
    }

    public interface GuiScrollContainer : GuiVComponent
    {
    }

    public interface GuiSimpleContainer : GuiVComponent
    {
    }

    public interface GuiTableControl : GuiVComponent
    {
    }

    public interface GuiCustomControl : GuiVComponent
    {
    }

    public interface GuiContainerShell : GuiVComponent
    {
    }

    public interface GuiDialogShell : GuiVComponent
    {
        void Close();
    }

    public interface GuiGOSShell : GuiVComponent
    {
    }

    public interface GuiShell : GuiVComponent
    {
    }

    /// <summary>An ALV grid: rows by 0-based number, columns by their ids.</summary>
    public interface GuiGridView : GuiShell
    {
        int RowCount { get; }
        int ColumnCount { get; }
        /// <summary>The column ids in their display order.</summary>
        GuiCollection ColumnOrder { get; }
        GuiCollection SelectedColumns { get; }
        void SelectAll();
        void ClearSelection();
        void Click(int Row, string Column);
        void DoubleClick(int Row, string Column);
        string GetCellValue(int Row, string Column);
    }
}
