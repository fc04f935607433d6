/*
 * Supplies the browser extension's script text, either from resources in the shared web-browser
 * assembly or from a file on disk. The parameterless constructor, also reached through Load, finds
 * that assembly and reads the background script and the joined content scripts into Backgroud and
 * Content. The file constructor only records FilePath, which LoadInjectCode reads later. An
 * instance made one way leaves the other way's properties null.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.GUI.Commons;
using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.WinAutomation.CommonUtility;
using System.IO;
using System.Reflection;

namespace CYVARO.RPA.Plugin.Edge
{
    internal class EdgeExtensionProvider
    {
        public string CodeId { get; private set; }

        public string Backgroud { get; private set; }

        public string Content { get; private set; }

        public string FilePath { get; private set; }

        Assembly asm;

        public EdgeExtensionProvider()
        {
            // A fixed identifier set only by the parameterless constructor.
            CodeId = "83bdc448c6e3bf75ea1f5a144568574885874416";

            // Looks in InstanceManager first and falls back to Assembly.Load. A load failure is
            // logged at Info level and asm stays null.
            asm = InstanceManager.GetAssembly("CYVARO.RPA.WebBrowser.Common");
            try
            {
                if (asm == null)
                {
                    asm = Assembly.Load("CYVARO.RPA.WebBrowser.Common");
                }
            }
            catch (Exception ex)
            {
                NLogger.Default.Info("加载公共类库WebBrowserCom " + ex.ToString());
            }

            // Runs after asm is resolved; each loader falls back to this class's own assembly when
            // asm is still null.
            Backgroud = LoadBackgroudCode();
            Content = LoadContentCode();
        }

        public EdgeExtensionProvider(string file)
        {
            FilePath = file;
        }

        public string LoadInjectCode()
        {
            StringBuilder sb = new StringBuilder();
            // A missing file, or a null FilePath from the parameterless constructor, ends in the
            // exception below.
            if (File.Exists(FilePath))
            {
                using (StreamReader sr = new StreamReader(FilePath))
                {
                    sb.Append(sr.ReadToEnd());
                }
            }
            else
            {
                throw new Exception("文件不存在");
            }

            return sb.ToString();
        }

        /// <summary>
        /// 加载插件
        /// </summary>
        public static EdgeExtensionProvider Load()
        {
            return new EdgeExtensionProvider();
        }

        private string LoadBackgroudCode()
        {
            if (asm == null)
            {
                asm = GetType().Assembly;
            }

            string[] scriptFiles = new[]
            {
                "backgroundscript.js",
            };

            StringBuilder sb = new StringBuilder();
            // The resource name is the fixed namespace prefix plus the file name.
            using (var s = asm.GetManifestResourceStream("CYVARO.RPA.WebBrowser.Common.ExtensionScripts." + scriptFiles[0]))
            using (var sr = new StreamReader(s))
            {
                sb.Append(sr.ReadToEnd());
            }

            return sb.ToString();
        }

        private string LoadContentCode()
        {
            if (asm == null)
            {
                asm = GetType().Assembly;
            }

            string[] scriptFiles = new[]
            {
            "commonscript.js",
            "contentscript.js",
        };
            StringBuilder sb = new StringBuilder();
            // Files are appended in list order, common script first. Only EdgeException is caught,
            // so a missing resource's null stream makes StreamReader throw to the caller.
            try
            {
                foreach (string file in scriptFiles)
                {
                    using (var s = asm.GetManifestResourceStream("CYVARO.RPA.WebBrowser.Common.ExtensionScripts." + file))
                    using (var sr = new StreamReader(s))
                    {
                        sb.Append(sr.ReadToEnd());
                    }
                }
            }
            catch (EdgeException ex)
            {
                NLogger.Default.Error("Edge Exception:" + ex.Message);
            }

            return sb.ToString();
        }
    }
}
