using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.WinAutomation.CommonUtility
{
    /// <summary>
    /// The common part of a selector. A captured selector is a JSON array of levels (SelectorProps:
    /// type, name, props) whose last segment holds what the whole selector shares:
    /// <c>{"type":"common","name":&lt;gui type&gt;,"props":[{"name":"version","value":"1.0"},
    /// {"name":"processPath",...},{"name":"cssSelector",...},{"name":"windowProps",...}]}</c>.
    /// Selectors of the older form (flat objects with title, url, cssSelector) have no such segment:
    /// their version reads as "".
    /// </summary>
    public static class ExtractViewData
    {
        private const string CommonType = "common";
        private const string CurrentVersion = "1.0";

        /// <summary>Reads the common segment's window props and selector version ("" when absent).</summary>
        public static void SelectCommonProps(string selector, out string windowProps, out string version)
        {
            JObject common = FindCommon(JToken.Parse(selector));
            windowProps = GetProp(common, "windowProps");
            version = GetProp(common, "version");
        }

        /// <summary>The CSS selector kept in the common segment ("" when absent).</summary>
        public static string SelectorCssSelector(string selector)
        {
            return GetProp(FindCommon(JToken.Parse(selector)), "cssSelector");
        }

        /// <summary>The selector's levels without the common segment (a selector without one comes back as it is).</summary>
        public static string ExtractSelectors(string selector)
        {
            JToken token = JToken.Parse(selector);
            JObject common = FindCommon(token);
            if (common == null)
            {
                return selector;
            }
            common.Remove();
            return token.ToString(Formatting.None);
        }

        /// <summary>Adds a common segment naming only the GUI type (e.g. a child selector built by a browser).</summary>
        public static string AddCommonProps(this string selector, string guiType)
        {
            return AddCommon(selector, guiType, null, null, null);
        }

        /// <summary>
        /// Adds the common segment of a captured element: GUI type, the owning program's path, the
        /// CSS selector (callers pass it as clickRelativelyCoord) and the window props (the process
        /// name). Every caller passes null for the fourth and sixth arguments; nothing is kept for them.
        /// </summary>
        public static string AddCommonProps(this string selector, eGuiType guiType, string processPath, object reserved4 = null,
            string clickRelativelyCoord = null, object reserved6 = null, string windowProps = null)
        {
            return AddCommon(selector, guiType.ToString(), processPath, clickRelativelyCoord, windowProps);
        }

        /// <summary>The path of the process's main module; processName receives its name.</summary>
        public static string GetMainModuleFilepath(int processId, out string processName)
        {
            Process process = Process.GetProcessById(processId);
            processName = process.ProcessName;
            return process.MainModule.FileName;
        }

        /// <summary>The captured selector as the indented JSON shown to the user.</summary>
        public static string VisualViewData(string selector)
        {
            return JToken.Parse(selector).ToString(Formatting.Indented);
        }

        private static string AddCommon(string selector, string guiType, string processPath, string cssSelector, string windowProps)
        {
            var levels = JArray.Parse(ExtractSelectors(selector));
            var props = new JArray { Prop("version", CurrentVersion) };
            if (processPath != null) props.Add(Prop("processPath", processPath));
            if (cssSelector != null) props.Add(Prop("cssSelector", cssSelector));
            if (windowProps != null) props.Add(Prop("windowProps", windowProps));
            levels.Add(new JObject { ["type"] = CommonType, ["name"] = guiType, ["props"] = props });
            return levels.ToString(Formatting.None);
        }

        private static JObject Prop(string name, string value) => new JObject { ["name"] = name, ["value"] = value };

        private static JObject FindCommon(JToken selector)
        {
            return selector is JArray levels && levels.LastOrDefault() is JObject last && (string)last["type"] == CommonType ? last : null;
        }

        private static string GetProp(JObject common, string name)
        {
            JToken prop = (common?["props"] as JArray)?.FirstOrDefault(p => (string)p["name"] == name);
            return (string)prop?["value"] ?? string.Empty;
        }
    }
}
