/*
 * Presents a selector item as a list of named string properties, and builds that list from a UI
 * Automation element. Each getter looks up the first property with a given name and returns its
 * value, or null when none exists. One constructor copies an existing item. The other fills
 * Properties in one of two ways: with process identity entries that are fixed as enabled and
 * cannot be disabled, or with the element's name, class and control type plus optional framework
 * and region entries. That second way falls back to control type alone when nothing else was
 * gathered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FlaUI.Core;
using FlaUI.Core.AutomationElements;
using CYVARO.RPA;
using CYVARO.RPA.WinAutomation.CommonUtility;
using RpaGuiAutomation;

namespace RpaSelectors
{
    internal class SelectorItemView : SelectorItem
    {
        public string Name
        {
            get
            {
                // Matching uses ordinal, case-sensitive string equality, and when names repeat the
                // first entry wins.
                var selectorProperty = Properties.Where(m => m.Name == "Name").FirstOrDefault();
                if(selectorProperty == null)
                    return null;
                return selectorProperty.Value;
            }

        }

        /// <summary>
        /// Each getter below follows the same lookup as Name, differing only in the property name
        /// it matches.
        /// </summary>
        public string ControlType
        {
            get
            {
                var selectorProperty = Properties.Where(m => m.Name == "ControlType").FirstOrDefault();
                return selectorProperty == null ? null : selectorProperty.Value;
            }

        }

        public string ClassName
        {
            get
            {
                var selectorProperty = Properties.Where(m => m.Name == "ClassName").FirstOrDefault();
                return selectorProperty == null ? null : selectorProperty.Value;
            }

        }

        public string AutomationId
        {
            get
            {
                var selectorProperty = Properties.Where(m => m.Name == "AutomationId").FirstOrDefault();
                return selectorProperty == null ? null : selectorProperty.Value;
            }

        }

        /// <summary>
        /// The location and size values stay strings; the element constructor writes them as plain
        /// decimal integers, so "-8" is a possible LocationX.
        /// </summary>
        public string LocationX
        {
            get
            {
                var selectorProperty = Properties.Where(m => m.Name == "LocationX").FirstOrDefault();
                return selectorProperty == null ? null : selectorProperty.Value;
            }

        }

        public string LocationY
        {
            get
            {
                var selectorProperty = Properties.Where(m => m.Name == "LocationY").FirstOrDefault();
                return selectorProperty == null ? null : selectorProperty.Value;
            }

        }

        public string Width
        {
            get
            {
                var selectorProperty = Properties.Where(m => m.Name == "Width").FirstOrDefault();
                return selectorProperty == null ? null : selectorProperty.Value;
            }

        }

        public string Height
        {
            get
            {
                var selectorProperty = Properties.Where(m => m.Name == "Height").FirstOrDefault();
                return selectorProperty == null ? null : selectorProperty.Value;
            }

        }

        /// <summary>
        /// Builds a view over an existing item by taking its backing field values, then its
        /// Properties and Element.
        /// </summary>
        public SelectorItemView(SelectorItem item)
        {
            this.SetBackingFieldValues(item._backingFieldValues);
            this.Properties = item.Properties;
            this.Element = item.Element;
        }


        /// <summary>
        /// The boolean picks between the process identity branch and the element description
        /// branch; the offsets, framework and application strings are used only in the second.
        /// </summary>
        public SelectorItemView(AutomationElement element, bool forceSearchKnownOnly, int xOffset = 0, int yOffset = 0, int width = 0, int height = 0, 
            int framework = -1, string application_class_name = "", string application_id = "")
        {
            this.Element = new AutomationGuiNode(element);
            this.Properties = new List<SelectorItemProperty>();

            if (forceSearchKnownOnly)
            {
                // When ProcessId is unsupported no entry is added, so Properties stays empty in
                // this branch.
                if (element.Properties.ProcessId.IsSupported)
                {
                    ProcessInfo processInfo = element.GetProcessInfo();
                    // An immersive process is identified by the flag, stored as "True", and its
                    // application user model id instead of by file or process name.
                    if (processInfo.IsImmersiveProcess)
                    {
                        Properties.Add(new SelectorItemProperty("IsImmersiveProcess", processInfo.IsImmersiveProcess.ToString()));
                        Properties.Add(new SelectorItemProperty("ApplicationUserModelId", processInfo.ApplicationUserModelId));
                    }
                    else {
                        if (!string.IsNullOrEmpty(processInfo.Filename))
                        {
                            // The check ignores case, so a notepad executable under a WindowsApps
                            // folder is stored as this one fixed path.
                            if (processInfo.Filename.ToLower().Contains(@"WindowsApps\".ToLower())
                                && processInfo.Filename.ToLower().EndsWith(@"\notepad.exe"))
                            {
                                processInfo.Filename = @"WindowsApp\notepad.exe";
                            }
                            Properties.Add(new SelectorItemProperty("FileName", processInfo.Filename));
                        }
                        if (!string.IsNullOrEmpty(processInfo.ProcessName))
                        {
                            Properties.Add(new SelectorItemProperty("ProcessName", processInfo.ProcessName));
                        }
                    }

                    // Added whenever ProcessId is supported, whatever kind of process was found.
                    Properties.Add(new SelectorItemProperty("Closed", "False"));
                }
                // Every identity entry is switched on and locked, while the item's own Enabled and
                // CanDisable are left untouched in this branch.
                foreach (var prop in Properties)
                {
                    prop.Enabled = true;
                    prop.CanDisable = false;
                }
            }
            else
            {
                // If any read below throws, the message is logged and the entries added before the
                // failure are kept.
                try
                {
                    if (element != null)
                    {
                        if (element.Properties.Name.IsSupported && !string.IsNullOrEmpty(element.Properties.Name.Value))
                        {
                            Properties.Add(new SelectorItemProperty("Name", element.Properties.Name.Value));
                        }
                        if (element.Properties.ClassName.IsSupported && !string.IsNullOrEmpty(element.Properties.ClassName))
                        {
                            Properties.Add(new SelectorItemProperty("ClassName", element.Properties.ClassName.Value));
                        }
                        if (element.Properties.ControlType.IsSupported)
                        {
                            if (!string.IsNullOrEmpty(element.Properties.ControlType.Value.ToString()))
                            {
                                Properties.Add(new SelectorItemProperty("ControlType", element.Properties.ControlType.Value.ToString()));
                            }
                        }
                    }
                    // The default of -1 omits this entry, so 0 and above are recorded.
                    if (framework > -1)
                    {
                        Properties.Add(new SelectorItemProperty("Framework", framework.ToString()));
                    }
                    // All six entries are added when either offset is non-zero: xOffset 0 with
                    // yOffset 40 still records LocationX "0", and width and height are recorded
                    // even when they are 0.
                    if (xOffset != 0 || yOffset != 0)
                    {
                        Properties.Add(new SelectorItemProperty("Application_ClassName", application_class_name));
                        Properties.Add(new SelectorItemProperty("Application_Id", application_id));
                        // The recognised region, relative to the window, as ConstructCVNode reads it back.
                        Properties.Add(new SelectorItemProperty("LocationX", xOffset.ToString()));
                        Properties.Add(new SelectorItemProperty("LocationY", yOffset.ToString()));
                        Properties.Add(new SelectorItemProperty("Width", width.ToString()));
                        Properties.Add(new SelectorItemProperty("Height", height.ToString()));
                    }
                }
                catch (Exception e)
                {
                    NLogger.Default.Error("[UIObject Initilization] " + e.Message);
                }
                // This guarantees at least one entry; since it runs only on an empty list,
                // ControlType is never duplicated.
                if (Properties.Count == 0)
                {
                    try
                    {
                        // ValueOrDefault supplies a default control type when the property cannot
                        // be read; with a null element and no framework or offset, this access
                        // throws instead.
                        FlaUI.Core.Definitions.ControlType type = element.Properties.ControlType.ValueOrDefault;
                        Properties.Add(new SelectorItemProperty("ControlType", type.ToString()));
                    }
                    catch (Exception)
                    {
                        // The exception propagates unchanged, so construction fails rather than
                        // leaving an empty selector.
                        throw;
                    }
                }
                foreach (var prop in Properties)
                {
                    prop.Enabled = true;
                    // A lone entry cannot be disabled, so at least one criterion always stays
                    // active: ControlType alone gives CanDisable false, while Name plus
                    // ControlType gives true for both.
                    prop.CanDisable = Properties.Count>1;
                }
                // Unlike the process identity branch, the item itself is enabled and may be
                // switched off.
                this.Enabled = true;
                this.CanDisable = true;
            }
        }
    }

		
}
