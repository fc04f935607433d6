/*
 * Holds the root-node mode used for node matching as a configuration type. The mode is serialized
 * under the JSON key "MatchRootNodeMode".
 */
using CYVARO.RPA.WinAutomation.CommonUtility;
using CYVARO.RPA.Plugin.Core.PluginBase;
using System.Windows;
using System.Xml.Serialization;
using FlaUI.Core.AutomationElements;

using Newtonsoft.Json;
using CYVARO.RPA.Plugin.Core.Commons;

namespace PluginSettings
{
    internal class MatchConfig : ConfigurationBase<MatchConfig>
    {
        /// <summary>
        /// 节点匹配根目录
        /// </summary>
        private RootNodeMode matchRootMode;
        /// <summary>
        /// The constructor is private, so other code cannot create instances with new.
        /// </summary>
        private MatchConfig()
        {
        }

        /// <summary>
        /// 获取或设置节点匹配根目录
        /// </summary>
        [JsonProperty("MatchRootNodeMode")]
        public RootNodeMode MatchRootMode { get => matchRootMode; set => matchRootMode = value; }
    }
}
