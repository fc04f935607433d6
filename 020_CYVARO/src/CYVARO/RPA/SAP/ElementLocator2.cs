using System.Drawing;
using Sap.Controls.GosShell;
using Sap.Controls;
using Sap.Controls.FrameWindow;
using Sap.Controls.Label;
using Sap.Controls.MainWindow;
using Sap.Controls.Menu;
using Sap.Controls.Menubar;
using Sap.Controls.ModalWindow;
using Sap.Controls.OkCodeField;
using Sap.Controls.PasswordField;
using SapBoxHandlers;
using SapButtonHandlers;
using SapCheckBoxHandlers;
using SapComboBoxHandlers;
using SapContainerShellHandlers;
using SapContextMenuHandlers;
using SapCustomControlHandlers;
using SapDialogShellHandlers;
using SapGui.RadioButtons;
using SapGui.ScrollContainers;
using SapGui.SimpleContainers;
using SapGui.StatusBars;
using SapGui.StubControls;
using SapGui.TableControls;
using SapGui.Tabs;
using SapGui.TabStrips;
using SapGui.TextFields;
using SapGui.TitleBars;
using SapGui.Toolbars;
using SapGui.UserAreas;
using SapShellHandlers;
using SapTextFieldHandlers;
using sapfewse;

namespace CYVARO.RPA.SAP
{
    /// <summary>020's lookups from a SAP GUI component to its adapter and its screen rectangle.</summary>
    internal static class ElementLocator2
    {
        /// <summary>
        /// The adapter of the component's control type (a subtype before the type it extends); a type
        /// without one gets StubControlAdapter, which supports nothing. Null for no component.
        /// </summary>
        internal static ControlAdapterBase GetUiElement(GuiComponent component)
        {
            // Cases are tried top to bottom and the first type the component has wins, so a case
            // placed below a type it extends would never be reached.
            switch (component)
            {
                // Null maps to null, which GetRegion turns into Rectangle.Empty.
                case null:
                    return null;
                case GuiButton _:
                    return new ButtonHandler();
                case GuiBox _:
                    return new BoxHandler();
                case GuiCheckBox _:
                    return new CheckBoxHandler();
                case GuiComboBox _:
                    return new ComboBoxHandler();
                case GuiRadioButton _:
                    return new RadioButtonAdapter();
                // Kept above GuiTextField so a C text field gets TextFieldHandler rather than
                // TextFieldAdapter; the password field below keeps its own adapter the same way.
                case GuiCTextField _:
                    return new TextFieldHandler();
                case GuiPasswordField _:
                    return new PasswordFieldAdapter();
                case GuiTextField _:
                    return new TextFieldAdapter();
                case GuiOkCodeField _:
                    return new OkCodeFieldAdapter();
                case GuiLabel _:
                    return new LabelAdapter();
                // Both window kinds sit above GuiFrameWindow, which then catches any other frame
                // window.
                case GuiMainWindow _:
                    return new MainWindowAdapter();
                case GuiModalWindow _:
                    return new ModalWindowAdapter();
                case GuiFrameWindow _:
                    return new FrameWindowAdapter();
                case GuiMenubar _:
                    return new MenubarAdapter();
                case GuiMenu _:
                    return new MenuAdapter();
                case GuiContextMenu _:
                    return new ContextMenuHandler();
                case GuiTitlebar _:
                    return new TitleBarAdapter();
                case GuiToolbar _:
                    return new ToolbarAdapter();
                case GuiStatusbar _:
                    return new StatusBarAdapter();
                case GuiUserArea _:
                    return new UserAreaAdapter();
                case GuiTabStrip _:
                    return new TabStripAdapter();
                case GuiTab _:
                    return new TabAdapter();
                case GuiTableControl _:
                    return new TableControlAdapter();
                case GuiScrollContainer _:
                    return new ScrollContainerAdapter();
                case GuiSimpleContainer _:
                    return new SimpleContainerAdapter();
                case GuiCustomControl _:
                    return new CustomControlHandler();
                case GuiContainerShell _:
                    return new ContainerShellHandler();
                case GuiDialogShell _:
                    return new DialogShellHandler();
                case GuiGOSShell _:
                    return new GosShellAdapter();
                // The general shell case comes after the container, dialog and GOS shells so each
                // of those keeps its own handler.
                case GuiShell _:
                    return new ShellHandler();
                default:
                    // Never null for a non-null component, so callers need no null check beyond
                    // the component's own.
                    return new StubControlAdapter();
            }
        }

        /// <summary>The component's screen rectangle as its adapter reads it; zero when it is none of the adapter's type.</summary>
        internal static Rectangle GetRegion(GuiComponent component)
        {
            // A fresh adapter is built on each call; only a null component takes the ?. branch and
            // yields Rectangle.Empty.
            return GetUiElement(component)?.GetBounds(component) ?? Rectangle.Empty;
        }
    }
}
