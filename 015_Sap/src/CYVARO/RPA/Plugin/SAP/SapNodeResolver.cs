using System.Drawing;
using ParamTables;
using Sap.Handlers.Button;
using Sap.Handlers.Container;
using Sap.Handlers.ContextMenu;
using Sap.Handlers.OkCodeField;
using Sap.Handlers.Shell;
using Sap.Handlers.Tab;
using Sap.Handlers.Titlebar;
using Sap.Handlers.CustomControl;
using sapfewse;
using Sap.Handlers;

namespace CYVARO.RPA.Plugin.SAP
{
    /// <summary>015's lookups from a SAP GUI component to what acts on it.</summary>
    internal static class SapNodeResolver
    {
        /// <summary>The handler of the component's control type; null for a type 015 has no handler of.</summary>
        internal static ControlHandlerBase GetHandler(GuiComponent component)
        {
            switch (component)
            {
                case GuiButton _:
                    return new ButtonHandler();
                case GuiCheckBox _:
                    return new SapCheckable();
                case GuiRadioButton _:
                    return new SapToggleTarget();
                case GuiTextField _:
                    return new SapTextField();
                case GuiOkCodeField _:
                    return new OkCodeFieldHandler();
                case GuiTab _:
                    return new TabHandler();
                case GuiTitlebar _:
                    return new TitlebarHandler();
                case GuiContextMenu _:
                    return new ContextMenuHandler();
                case GuiCustomControl _:
                    return new CustomControlHandler();
                case GuiContainerShell _:
                    return new ContainerHandler();
                // A grid view is a shell; a dialog shell is not, but ShellHandler's text and close act on it.
                case GuiShell _:
                case GuiDialogShell _:
                    return new ShellHandler();
                default:
                    return null;
            }
        }

        /// <summary>The component's screen rectangle as its handler reads it; zero when no handler takes it.</summary>
        internal static Rectangle GetBounds(GuiComponent component)
        {
            return GetHandler(component)?.GetBounds(component) ?? Rectangle.Empty;
        }

        /// <summary>The rows of a grid view; null for any other component.</summary>
        internal static ITableDataProvider GetTableDataProvider(GuiComponent component)
        {
            return component is GuiGridView grid ? new GridViewTableProvider(grid) : null;
        }
    }
}
