/*
 * Builds SAP selector items in one of three ways: as a copy of an existing SelectorItem, from a
 * single id, or from a FlaUI automation element. In the element case, the element's process and
 * identity become named selector properties. Each constructor fills Properties itself.
 */
using System.Collections.Generic;
using FlaUI.Core.AutomationElements;
using System;
using System.Linq;
using FlaUI.Core.Tools;
using sapfewse;
using FlaUI.Core.Patterns;
using FlaUI.Core.WindowsAPI;

namespace CYVARO.RPA.SAP
{
    public class SAPSelectorItem : SelectorItem
    {
        public SAPSelectorItem()
        {
        }

        public SAPSelectorItem(SelectorItem item)
        {
            // Copies the backing values first, then points Properties at the source item's own
            // list. The two items then share one list, so adding to either shows in both.
            this.SetBackingFieldValues(item._backingFieldValues);
            this.Properties = item.Properties;
        }
        public SAPSelectorItem(string id)
    : base()
        {
            this.Properties = new List<SelectorItemProperty>();
            this.Properties.Add(new SelectorItemProperty("id", id));
        }

        public SAPSelectorItem(AutomationElement element)
        {
            // Properties stays an empty list when the element does not support ProcessId, because
            // every property below is added only inside that check.
            this.Properties = new List<SelectorItemProperty>();
            if (element.Properties.ProcessId.IsSupported)
            {
                var r = element.GetProcessInfo();
                if (!string.IsNullOrEmpty(r.Filename))
                {
                    // Lowercasing makes the match case-insensitive. A file name containing this
                    // string is recorded under the path "java" instead.
                    if (r.Filename.ToLower().Contains("assistivelauncher.exe"))
                    {
                        r.Filename = "java";
                    }
                    this.Properties.Add(new SelectorItemProperty("path", r.Filename));
                }

                this.Properties.Add(new SelectorItemProperty("process", r.ProcessName));
                this.Properties.Add(new SelectorItemProperty("appname", "sap"));
                this.Properties.Add(new SelectorItemProperty("classname", element.ClassName));
                this.Properties.Add(new SelectorItemProperty("name", element.Name));

            }

        }
    }
}
