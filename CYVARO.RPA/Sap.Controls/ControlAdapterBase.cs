using System;
using System.Drawing;
using CYVARO.RPA.SAP;
using sapfewse;

namespace Sap.Controls
{
    /// <summary>
    /// 020's adapter of one SAP GUI control type; ElementLocator2 gives the one for a component. An adapter
    /// overrides the verbs its control has: the others are not supported, and the bounds of a component it
    /// does not handle are the zero rectangle, which the node reads as "no control there".
    /// </summary>
    public abstract class ControlAdapterBase
    {
        /// <summary>The control's action (press, focus, tick, write context.text, set context.opened).</summary>
        public virtual void Perform(ApplicationContext context) => throw new NotSupportedException();

        public virtual Rectangle GetBounds(GuiComponent component) => Rectangle.Empty;

        public virtual string GetText(ApplicationContext context) => throw new NotSupportedException();

        public virtual void SetText(ApplicationContext context, string txt) => throw new NotSupportedException();

        /// <summary>Closes the window the path names.</summary>
        public virtual void Close(ApplicationContext context) => throw new NotSupportedException();
    }
}
