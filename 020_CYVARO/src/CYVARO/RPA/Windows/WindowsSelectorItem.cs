using System;
using System.Collections.Generic;
using System.Linq;
using FlaUI.Core.AutomationElements;
using FlaUI.Core.Conditions;
using FlaUI.Core.Definitions;
using RpaSelectors;
using UiaControlType = FlaUI.Core.Definitions.ControlType;

namespace CYVARO.RPA.Windows
{
    /// <summary>
    /// One level of a Windows (UI Automation) selector. It is SelectorItemView's item: a top-level
    /// window is recorded by its process (FileName, ProcessName or ApplicationUserModelId, and
    /// "Closed"), any other level by Name, ClassName and ControlType, plus its "index" among the
    /// parent's children. Matches finds the elements a level names under a parent.
    /// </summary>
    internal class WindowsSelectorItem : SelectorItemView
    {
        public WindowsSelectorItem(SelectorItem item) : base(item)
        {
        }

        /// <summary>
        /// isWindow records the process identity of the window; otherwise the element's own
        /// properties and its index (-1 when it has none).
        /// </summary>
        public WindowsSelectorItem(AutomationElement element, bool isWindow, int index = -1) : base(element, isWindow)
        {
            if (!isWindow)
            {
                Properties.Add(new SelectorItemProperty("index", index.ToString()) { Enabled = index >= 0, CanDisable = true });
            }
        }

        /// <summary>
        /// The UI Automation condition of the enabled Name, ClassName, ControlType and AutomationId
        /// properties (true for an item that has none of them).
        /// </summary>
        public AndCondition BuildCondition()
        {
            var library = UIANode.UIAAutomation.PropertyLibrary.Element;
            List<ConditionBase> conditions = new List<ConditionBase>();
            foreach (SelectorItemProperty p in Properties.Where(p => p.Enabled))
            {
                switch (p.Name)
                {
                    case "Name":
                        conditions.Add(new PropertyCondition(library.Name, p.Value));
                        break;
                    case "ClassName":
                        conditions.Add(new PropertyCondition(library.ClassName, p.Value));
                        break;
                    case "AutomationId":
                        conditions.Add(new PropertyCondition(library.AutomationId, p.Value));
                        break;
                    case "ControlType":
                        if (Enum.TryParse(p.Value, out UiaControlType controlType))
                        {
                            conditions.Add(new PropertyCondition(library.ControlType, controlType));
                        }
                        break;
                }
            }
            if (conditions.Count == 0)
            {
                conditions.Add(TrueCondition.Default);
            }
            return new AndCondition(conditions);
        }

        /// <summary>
        /// The elements under parent that this level names: its children (childrenOnly) or all its
        /// descendants. From the desktop, a window level also has to belong to the recorded process.
        /// </summary>
        public AutomationElement[] Matches(AutomationElement parent, bool fromDesktop, bool childrenOnly)
        {
            AutomationElement[] found = parent.FindAll(childrenOnly ? TreeScope.Children : TreeScope.Descendants, BuildCondition());
            if (!fromDesktop)
            {
                return found;
            }
            return found.Where(MatchesProcess).ToArray();
        }

        private bool MatchesProcess(AutomationElement element)
        {
            var identity = Properties.Where(p => p.Enabled && (p.Name == "FileName" || p.Name == "ProcessName" || p.Name == "ApplicationUserModelId")).ToList();
            if (identity.Count == 0)
            {
                return true;
            }
            if (!element.Properties.ProcessId.IsSupported)
            {
                return false;
            }
            ProcessInfo info = element.GetProcessInfo();
            foreach (SelectorItemProperty p in identity)
            {
                string actual = p.Name == "FileName" ? info.Filename : p.Name == "ProcessName" ? info.ProcessName : info.ApplicationUserModelId;
                if (!string.Equals(actual, p.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
