/*
 * Captures the desktop and lets the user pick an image in a dialog. A worker thread posts that
 * image as base64 JSON to an HTTP recognition service and writes the reply to a .json file.
 * Meanwhile, a modal waiting window blocks the calling thread until the worker closes it, and any
 * worker exception is rethrown to the caller. ShowElements later reads a JSON array file beside
 * the image into CVItem objects and shows them with the image. ImageFile is the state that links
 * these steps.
 */
using FlaUI.Core.AutomationElements;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.CV;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using CYVARO.RPA.Plugin.Core;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace ScreenRecognition
{
    /// <summary>
    /// 视觉操作类。
    /// </summary>
    internal class ImageRecognizer
    {
        /// <summary>
        /// Filled only by LoadItems; it stays null until LoadItems runs.
        /// </summary>
        private CVObjs CvObjs = null;
        /// <summary>
        /// Image path shared by capture, LoadItems and ShowElements; it is empty until set.
        /// </summary>
        private string ImageFile = string.Empty;

        /// <summary>
        /// Static, so one waiting window reference is shared by all instances; the worker closes
        /// whichever window was assigned last.
        /// </summary>
        private static WaitingWnd WW;

        /// <summary>
        /// 获取图片路径。
        /// </summary>
        public string GetFilePath()
        {
            return this.ImageFile;
        }

        /// <summary>
        /// 设置图片路径。
        /// </summary>
        public void SetFilePath(string filePath)
        {
            this.ImageFile = filePath;
        }

        /// <summary>
        /// 截取屏幕并对选取的图片进行视觉识别。
        /// </summary>
        public string CaptureScreenText()
        {
            // The whole desktop is captured and handed to the selection window.
            var pwnd = UiCommon.UIAAutomation.GetDesktop().Capture();
            var wnd = new CVScreenWnd(pwnd, null);
            var cvr = string.Empty;
            ExceptionDispatchInfo error = null;
            // Modal; after it returns, the window's FilePath names the image to recognize.
            wnd.ShowDialog();
            this.SetFilePath(wnd.FilePath);

            // Created on the calling thread, so the worker can only reach it through its
            // Dispatcher.
            WW = new WaitingWnd();

            // 启动一个线程，等待 CV 解析的结果。
            Thread t = new Thread(delegate ()
            {
                try
                {
                    cvr = ReadImage(wnd.FilePath); // 运行次解析。
                    // 结果出来将其保存，以供调试使用。
                    using (FileStream fs = File.Create(Path.GetFileNameWithoutExtension(wnd.FilePath) + ".json"))
                    {
                        byte[] bs = Encoding.UTF8.GetBytes(cvr);
                        fs.Write(bs, 0, bs.Length);
                        fs.Flush();
                    }
                }
                catch (Exception ex)
                {
                    // Captured so that it can be rethrown on the calling thread with its original
                    // stack trace.
                    error = ExceptionDispatchInfo.Capture(ex);
                }
                finally
                {
                    // Placed in finally so the waiting window closes on success and failure;
                    // otherwise the blocking ShowDialog below would never return.
                    WW.Dispatcher.Invoke(() =>
                    {
                        WW.Close();
                    });
                }
            });
            t.Start();
            // Blocks the calling thread until the worker closes the window; after that, cvr and
            // error hold the worker's results.
            WW.ShowDialog();
            if (error != null)
            {
                error.Throw();
            }
            return cvr;
        }

        /// <summary>
        /// 解析图片元素。
        /// </summary>
        /// <param name="filePath">图片路径。</param>
        /// <returns>CV 解析后的返回结果。</returns>
        private string ReadImage(string filePath)
        {
            // The image is sent as base64 in a JSON payload with app "default" and client user and
            // MAC headers; the raw response body is returned unchanged.
            var b64 = ImageHelper.Bitmap2Base64(new Bitmap(Image.FromFile(filePath)));
            HttpItem item = new HttpItem();
            item.URL = "http://127.0.0.1:8001/picture/info";
            item.Method = "post";
            var j = JsonHelper.JsonByNewtonJson(new Payload() { image = b64, app = "default" });
            item.Postdata = j;
            item.Header.Add("ClientUser", GlobleConfigurations.ClientUser);
            item.Header.Add("ClientMac", GlobleConfigurations.ClientMac);
            HttpHelper helper = new HttpHelper();
            var html = helper.GetHtml(item).Html;
            return html;
        }

        /// <summary>
        /// 展示视觉识别文本框架。
        /// </summary>
        public void ShowElements(string imagePath = null)
        {
            // A null argument keeps the path set earlier, for example by CaptureScreenText.
            if (imagePath != null)
            {
                this.SetFilePath(imagePath);
            }
            this.LoadItems();
            var w = new CVElementWnd(this.GetFilePath(), this.CvObjs);
            w.ShowDialog();
        }

        public void LoadItems()
        {
            var json = string.Empty;
            // The JSON path comes from replacing ".png" in the image path, so "a/b.png" becomes
            // "a/b.json".
            using (var fs = File.OpenRead(this.GetFilePath().Replace(".png", ".json")))
            {
                byte[] jsonBytes = new byte[fs.Length];
                fs.Read(jsonBytes, 0, jsonBytes.Length);
                json = Encoding.UTF8.GetString(jsonBytes);
            }
            // The top-level JSON must be an array, or this cast fails.
            var cs = (JArray)JsonHelper.JsonDesByNewtonJson(json);
            var list = new List<CVItem>();
            foreach (var item in cs.Children())
            {
                // Each element is turned back into text and deserialized separately into a CVItem.
                var cvItem = JsonHelper.JsonDesByNewtonJson<CVItem>(item.ToString());
                list.Add(cvItem);
            }
            // A new CVObjs replaces any earlier results, so repeated calls do not accumulate
            // items.
            this.CvObjs = new CVObjs();
            this.CvObjs.TextResults.Clear();
            this.CvObjs.TextResults.AddRange(list);
        }
    }
}
