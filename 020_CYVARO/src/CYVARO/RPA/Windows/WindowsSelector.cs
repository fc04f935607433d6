/*
 * Builds a selector path for a UI Automation element. The constructor walks from the element up
 * through its parents and reverses that chain, so it runs from the top-level window down to the
 * element. It then adds one WindowsSelectorItem per level to the base Selector, recording each
 * level's position among its siblings and switching off properties or whole items that match fixed
 * class-name and control-type rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Windows.Forms;
using FlaUI.Core.Input;
using FlaUI.Core.AutomationElements;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Database;
using System.IO.Compression;


namespace CYVARO.RPA.Windows
{
    public class WindowsSelector : Selector
    {
        /// <summary>
        /// Compared with ClassName after ToLower, so it only matches because it is written in
        /// lowercase.
        /// </summary>
        private const string SpecialWindowClassName = "unresolved-class-name";

        public WindowsSelector(string json) : base(json)
        {
        }

        public WindowsSelector(AutomationElement element, WindowsSelector anchor)
        {
            AutomationElement temp = null;
            List<AutomationElement> elements = new List<AutomationElement>();
            // The chain is collected bottom-up, and an element whose Parent is null (the root) is
            // never added, so the list starts at a child of the root.
            while (element != null)
            {
                try
                {
                    if (element.Parent != null)
                        elements.Add(element);
                }
                catch (Exception)
                {
                    //activeDoc可能不循序
                }
                try
                {
                    // If reading the parent throws, the walk stops at this element.
                    element = element.Parent;
                }
                catch (Exception ex)
                {
                    NLogger.Default.Error(ex);
                    element = null;
                }
            }
            elements.Reverse();
            // With nothing collected, the method returns before Clear runs, so the selector's
            // items are left as they were.
            if (elements.Count == 0) { NLogger.Default.Info("未找到元素"); return; }
            //第一元素为窗口下标控件
            temp = elements.First();
            //最后元素为选中的控制元素
            element = elements.Last();

            Clear();
            // Without an anchor, the top-level element is first added as its own item, built with
            // true and index -1. The loop then adds it again at i == 0, built with false.
            if (anchor == null)
            {
                WindowsSelectorItem windowsSelectorItem = new WindowsSelectorItem(temp, true, -1);
                windowsSelectorItem.Enabled = true;
                Add(windowsSelectorItem);
            }
            // Once any level's ClassName is an IE frame or Chrome window class, this stays true
            // for every later level, so deeper 'document' control types are disabled too.
            bool b_Document = false;
            for (int i = 0; i < elements.Count(); i++)
            {
                AutomationElement el = elements[i];
                int index = -1;
                // The index is the element's position among its parent's children, so a third
                // child gives 2. It stays -1 for the first level or when no child matches, and if
                // several children match, the last one wins.
                if (el.Parent != null && i > 0)
                {
                    var children = el.Parent.FindAllChildren();
                    for (int j = 0; j < children.Count(); j++)
                    {
                        if (el.Equals(children[j]))
                        {
                            index = j;
                        }
                    }
                }
                WindowsSelectorItem item = new WindowsSelectorItem(el, false, index);
                // RuntimeId is kept on every item but disabled.
                var findtag = item.Properties.Where(c => c.Name == "RuntimeId").FirstOrDefault();
                if (findtag != null) { findtag.Enabled = false; }
                if (i == 0 || i == elements.Count() - 1)
                {
                    //第一和最后的不允许取消选择
                    item.CanDisable = false;
                }
                //禁用所有包含@和url
                foreach (var prop in item.Properties)
                {
                    // A ClassName holding at least two '@' characters is disabled; for 'a@b@c',
                    // '@' is found at 1 and again at 3.
                    int i1 = prop.Value.IndexOf("@");
                    if(prop.Name == "ClassName" && i1 > -1 && prop.Value.IndexOf("@",i1+1) > i1)
                    {
                        prop.Enabled = false;
                    }
                    // A desktop class disables the whole item, but its properties are still
                    // processed and the item is still added.
                    if (prop.Name == "ClassName" && prop.Value.ToLower() == "desktop")
                    {
                        item.Enabled = false;
                    }
                    if (prop.Name == "ClassName")
                    {
                        if (prop.Value.ToLower() == "ieframe" || prop.Value.ToLower() == "chrome_widgetwin_1")
                        {
                            b_Document = true;
                        }
                    }
                    if (prop.Name == "LocalizedControlType" && prop.Value.ToLower() == "document" && b_Document)
                    {
                        prop.Enabled = false;
                    }
                    
                }
                //特定窗口类时禁用第一个控件类型
                if (item.Properties.Where(p => p.Name == "ClassName" && p.Value.ToLower() == SpecialWindowClassName).ToList().Count > 0)
                {
                    // Only the first LocalizedControlType property is disabled, if one exists.
                    var firstdb = item.Properties.Where(p => p.Name == "LocalizedControlType").ToList();
                    if(firstdb.Count > 0)
                    {
                        firstdb[0].Enabled = false;
                    }
                }
                Add(item);
            }
        }
    }
}
