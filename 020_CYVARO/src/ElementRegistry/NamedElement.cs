/*
 * Keeps a static index of UI Automation elements grouped by name, each stored with a snapshot of
 * its bounding rectangle, and answers which registered element under a name lies at a screen
 * point. Register appends under the name, creating its list on first use. FindElementAt works from
 * the stored rectangles only, and Clear empties the whole index.
 */
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.UIA3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace ElementRegistry
{
    class NamedElement
    {
        private static Dictionary<string, List<NamedElement>> elementsByName = new Dictionary<string, List<NamedElement>>();
        private FlaUI.Core.AutomationElements.AutomationElement element;
        private int order;
        private System.Drawing.Rectangle bounds;
        /// <summary>
        /// Counts distinct names, not elements.
        /// </summary>
        public static int Count
        {
            get
            {
                return elementsByName.Count;
            }
        }
        public System.Drawing.Rectangle Bounds
        {
            get
            {
                return bounds;
            }
        }
        public static void Clear()
        {
            elementsByName.Clear();
        }
        public static void Register(string name, NamedElement namedElement)
        {
            if (!elementsByName.ContainsKey(name))
            {
                elementsByName.Add(name, new List<NamedElement>());
            }
            elementsByName[name].Add(namedElement);
        }
        public NamedElement(FlaUI.Core.AutomationElements.AutomationElement element, int order)
        {
            this.element = element;
            this.order = order;
            // Bounds are captured once at construction and not refreshed afterwards.
            bounds = new System.Drawing.Rectangle(element.BoundingRectangle.X, element.BoundingRectangle.Y, element.BoundingRectangle.Width, element.BoundingRectangle.Height);
        }
        private bool Contains(System.Drawing.Point point)
        {
            // Edges are inclusive, so a point exactly on the right or bottom edge counts as
            // inside.
            if (point.X >= bounds.X && point.X <= bounds.X + bounds.Width && point.Y >= bounds.Y && point.Y <= bounds.Y + bounds.Height)
            {
                return true;
            }
            return false;
        }
        public static FlaUI.Core.AutomationElements.AutomationElement FindElementAt(string name, System.Drawing.Point point)
        {
            List<NamedElement> list = null;
            if (elementsByName.ContainsKey(name))
            {
                list = elementsByName[name];
            }
            if (list != null)
            {
                // Sorting by width descending and taking the last gives the narrowest containing
                // element; for example, widths 300, 120 and 40 yield the 40-wide one. Because the
                // sort is stable, the later-registered element wins a tie, and the order field
                // plays no part here.
                var ww = from r in list
                         where r.Contains(point)
                         orderby r.bounds.Width descending
                         select r;
                //获取宽度最小的元素
                NamedElement result = ww.LastOrDefault();
                return result?.element;
            }
            return null;
        }
    }
}
