/*
 * Keeps a static index of UI Automation elements, grouped first by process id and then by a string
 * key, each stored with a snapshot of its bounding rectangle and an order number. Register adds
 * entries, creating the nested dictionary and list on first use. FindElementAt answers a point
 * query from those snapshots alone, without querying UI Automation again. Clear drops every
 * process at once, while Generation and CacheEnabled are plain static values exposed for callers.
 */
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Definitions;
using FlaUI.UIA2;
using FlaUI.UIA3;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElementCache
{
    class CachedElement
    {
        /// <summary>
        /// Maps processId to key to elements in registration order; the map is shared by all
        /// instances and the code shown here takes no lock on it.
        /// </summary>
        private static Dictionary<int, Dictionary<string, List<CachedElement>>> elementsByProcess = new Dictionary<int, Dictionary<string, List<CachedElement>>>();
        private static int generation = 0;
        private static bool cacheEnabled = false;
        private FlaUI.Core.AutomationElements.AutomationElement element;
        private int order;
        private System.Drawing.Rectangle bounds;
        internal static int Generation
        {
            get
            {
                return generation;
            }
            set
            {
                generation = value;
            }
        }
        internal static bool CacheEnabled
        {
            get
            {
                return cacheEnabled;
            }
            set
            {
                cacheEnabled = value;
            }
        }
        /// <summary>
        /// Counts processes, not registered elements.
        /// </summary>
        public static int ProcessCount
        {
            get
            {
                return elementsByProcess.Count;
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
            elementsByProcess.Clear();
        }
        public static void Register(int processId, string key, CachedElement cachedElement)
        {
            // Both levels are created on demand, so callers need not prepare a process or key
            // first; registering the same element twice simply appends it twice.
            if (!elementsByProcess.ContainsKey(processId))
            {
                elementsByProcess.Add(processId, new Dictionary<string, List<CachedElement>>());
                elementsByProcess[processId].Add(key, new List<CachedElement>());
            }
            if (!elementsByProcess[processId].ContainsKey(key))
            {
                elementsByProcess[processId].Add(key, new List<CachedElement>());
            }
            elementsByProcess[processId][key].Add(cachedElement);
        }
        public CachedElement(FlaUI.Core.AutomationElements.AutomationElement element, int order)
        {
            this.element = element;
            this.order = order;
            // Bounds are copied once here, so later moves of the live element are not reflected
            // unless a new CachedElement is built.
            bounds = new System.Drawing.Rectangle(element.BoundingRectangle.X, element.BoundingRectangle.Y, element.BoundingRectangle.Width, element.BoundingRectangle.Height);
        }
        private bool Contains(System.Drawing.Point point)
        {
            // Edges are inclusive: for bounds (10, 20, 100, 50), both (110, 70) and (10, 20) count
            // as inside.
            if (point.X >= bounds.X && point.X <= bounds.X + bounds.Width && point.Y >= bounds.Y && point.Y <= bounds.Y + bounds.Height)
            {
                return true;
            }
            return false;
        }
        public static FlaUI.Core.AutomationElements.AutomationElement FindElementAt(int processId, string key, System.Drawing.Point point)
        {
            try
            {
                List<CachedElement> list2 = null;
                if (elementsByProcess.ContainsKey(processId) && elementsByProcess[processId].ContainsKey(key))
                {
                    list2 = elementsByProcess[processId][key];
                }
                if (list2 != null)
                {
                    // Among the elements containing the point, the one with the highest order is
                    // returned as topmost. OrderBy is stable, so on equal order the element
                    // registered last wins. An unknown process or key, or no hit, gives null.
                    var ww = from r in list2
                             where r.Contains(point)
                             orderby r.order
                             select r;
                    //获取最上层
                    CachedElement result = ww.LastOrDefault();
                    return result?.element;
                }
            }
            catch (Exception)
            {
                // Exceptions are rethrown unchanged to the caller.
                throw;
            }
            return null;
        }
    }
}
