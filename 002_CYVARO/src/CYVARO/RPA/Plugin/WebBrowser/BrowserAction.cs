/*
 * Wraps one browser driver picked from the registered drivers and passes automation requests to
 * it: navigation, tabs, cookies, scripts, screenshots and downloads. Instances come from
 * GetActionBase, which matches the requested browser type against each driver's GuiType and wraps
 * the driver that match produces. Most members call Active on the driver before forwarding, so the
 * operation runs against this browser. StartCapture, StartConfig, ElementExecutejs, Create and
 * Acquire forward without that step. RetryCheckTab re-attaches by url when the driver reports that
 * its tab is gone.
 */
using CYVARO.RPA.WebBrowser.Common;
using Newtonsoft.Json;
using System;
using CYVARO.RPA.WinAutomation.CommonUtility;
using System.Diagnostics;
using System.Collections.Generic;
using static CYVARO.RPA.WebBrowser.Common.WebButton;

namespace CYVARO.RPA.Plugin.WebBrowser
{
    public class BrowserAction
    {
        private IActionBase actionBase;

        public static BrowserAction browserAction;

        readonly eGuiType browserType;

        public BrowserAction(IActionBase actionBase)
        {
            this.actionBase = actionBase;
        }

        /// <summary>
        /// Scans WebBrowserManager.Info.ActionBase in order and stops at the first driver whose
        /// GuiType name equals browserParams.browserType, ignoring case, so "Chrome" and "chrome"
        /// both match. The matched driver's GetActionBase builds the instance that gets wrapped. It
        /// returns null when no driver matches, so callers must check the result before using it.
        /// </summary>
        public static BrowserAction GetActionBase(BrowserParams browserParams)
        {
            foreach (IActionBase actionBase in WebBrowserManager.Info.ActionBase)
            {
                if (actionBase.GuiType.ToString().Equals(browserParams.browserType,StringComparison.OrdinalIgnoreCase))
                {
                    NLogger.Default.Trace($"GetActionBase {actionBase.GuiType}");
                    return new BrowserAction(actionBase.GetActionBase(browserParams));
                }
            }
            return null;
        }

        /// <summary>
        /// Passes straight through without activating the browser first; when no url is given, the
        /// default url is sent to the driver.
        /// </summary>
        public string StartCapture(string jsPath, string config = null, string url = "www.baidu.com")
        {
            return actionBase.StartCapture(jsPath, config, url);
        }

        public string StartConfig(string jsPath, string config = null, string url = "www.baidu.com")
        {
            return actionBase.StartConfig(jsPath, config, url);
        }

        public string ElementExecutejs(string selector,string scriptCode, string @params)
        {
            return actionBase.ElementExecutejs(selector, scriptCode, @params);
        }

        public bool IsLoaded()
        {
            // Activating first points the driver at this browser before the query runs; the
            // forwarding members below keep the same Active-then-call order.
            actionBase.Active();
            return actionBase.IsLoaded();
        }

        public string GetTabDetail(string value= null)
        {
            actionBase.Active();
            return actionBase.GetTabDetail(value);
        }

        public string GetScroll()
        {
            actionBase.Active();
            return actionBase.GetScroll();
        }

        public void Scroll(string value)
        {
            actionBase.Active();
            actionBase.Scroll(value);
        }

        public string GetCookie(string url,string name) {
            actionBase.Active();
            return actionBase.GetCookies(url,name);
        }

        public string GetCookies(string url,string name = null)
        {
            actionBase.Active();
            return actionBase.GetCookies(url, null);
        }

        public void SetCookie(string url,string value)
        {
            actionBase.Active();
            actionBase.SetCookie(url, value);
        }

        public void Minimized()
        {
            actionBase.Active();
            actionBase.Minimized();
        }
        public void Maximized()
        {
            actionBase.Active();
            actionBase.Maximized();
        }

        /// <summary>
        /// Only url and timeout reach the driver, and Active is not called, since no browser is
        /// attached before creation.
        /// </summary>
        public string Create(string url, string browserType = "chrome",int timeout = 1000)
        {
            BrowserParams browserParams = new BrowserParams();

            return actionBase.Create(url,timeout);
        }

        /// <summary>
        /// Looks up an existing browser by value, read according to mode, with index and isActive
        /// passed through; this member does not call Active, and isActive is handed to the driver
        /// instead.
        /// </summary>
        public string Acquire(string value,string mode = "title" , int index = 1, string browserType = "chrome",bool isActive = true) 
        {
            return actionBase.Acquire(value,mode,index: index,isActive:isActive);
        }

        public string Navigate(string url,int timeout = 1000)
        {
            actionBase.Active();
            return actionBase.Navigate(url,timeout);
        }

        public void Close()
        {
            actionBase.Active();
            actionBase.Close();
        }

        public void CloseAll()
        {
            actionBase.Active();
            actionBase.CloseAll();
        }

        public void Active()
        {
            actionBase.Active();
        }
        public string Download(string selector,string saveFile = "",string fileName = "",int timeout = 10000)
        {
            actionBase.Active();
            return actionBase.Download(selector, saveFile,fileName, timeout);
        }

        public string DownloadUrl(string downLoadUrl, string saveFile = "", int timeout = 10000)
        {
            actionBase.Active();
            return actionBase.DownloadUrl(downLoadUrl, saveFile, timeout);
        }

        public void GoBack()
        {
            actionBase.Active();
            actionBase.GoBack();
        }

        public void GoForward()
        {
            actionBase.Active();
            actionBase.GoForward();
        }

        public void ReLoad()
        {
            actionBase.Active();           
            actionBase.ReLoad();
        }

        public bool Wait(int timeout = 10000)
        {
            actionBase.Active();
            return actionBase.Wait(timeout);
        }

        public void Stop()
        {
            actionBase.Active();
            actionBase.Stop();
        }

        public void RemoveCookie(string url,string name = "")
        {
            actionBase.Active();
            actionBase.RemoveCookie(url, name);
        }

        public string GetUrl()
        {
            actionBase.Active();
            return actionBase.GetUrl();
        }

        public string GetTitle()
        {
            actionBase.Active();
            return actionBase.GetTitle();
        }

        public void Screenshot(string savePath = "")
        {
            actionBase.Active();
            actionBase.Screenshot(savePath);
        }

        public void CaptureScreenshot(bool saveToClp, int cutRange, string savePath, bool cover, int height)
        {
            actionBase.Active();
            actionBase.CaptureScreenshot(saveToClp, cutRange, savePath, cover, height);
        }

        public string Executejs(string title,string url, string scriptCode, string @params)
        {
            actionBase.Active();
            return actionBase.Executejs(title, url, scriptCode, @params);
        }

        public string GetDocument()
        {
            actionBase.Active();
            return actionBase.GetDocument();
        }

        /// <summary>
        /// The driver must be an AbActionBase for the tab check. Otherwise the cast throws, and
        /// that exception is caught and logged at Info level, just like bad JSON or a missing key.
        /// This member therefore does not throw out of its shown body.
        /// </summary>
        public void RetryCheckTab(string webData)
        {
            try
            {
                if (!((AbActionBase)actionBase).IsExistTab())
                {
                    // webData must be a JSON object with a "url" member, for example
                    // {"url":"..."}. Its value is turned into a string and used to re-acquire by
                    // url at index 1 with activation on.
                    var Object = JsonConvert.DeserializeObject<Dictionary<string, Object>>(webData);
                    actionBase.Acquire(Object["url"].ToString(), "url", 1, true);
                }
            }
            catch (Exception e)
            {
                NLogger.Default.Info($"msg:{e.Message}");
            }
        }
    }
}
