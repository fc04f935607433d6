using System;
using System.Drawing;
using CYVARO.RPA.Plugin.SAP;
using sapfewse;

namespace Sap.Handlers
{
    /// <summary>
    /// 015's handler of one SAP GUI control type; SapNodeResolver gives the one for a component. A handler
    /// overrides the verbs its control has: the others are not supported, and the bounds of a component it
    /// does not handle are the zero rectangle, which the node reads as "no control there".
    /// </summary>
    public abstract class ControlHandlerBase
    {
        /// <summary>The control's action (a button's Press, a command field's Opened).</summary>
        public virtual void Invoke(ApplicationContext o) => throw new NotSupportedException();

        public virtual Rectangle GetBounds(GuiComponent o) => Rectangle.Empty;

        public virtual string GetText(ApplicationContext o) => throw new NotSupportedException();

        public virtual void SetText(ApplicationContext o, string s) => throw new NotSupportedException();

        /// <summary>Closes the window the path names.</summary>
        public virtual void Close(ApplicationContext o) => throw new NotSupportedException();
    }
}
