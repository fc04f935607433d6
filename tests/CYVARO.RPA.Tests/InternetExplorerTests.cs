using System;
using System.IO;
using System.Reflection;
using System.Text;
using CYVARO.RPA.IE;
using CYVARO.RPA.Plugin.IE.Core;
using HtmlAgilityPack;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>
    /// The IE jobs that need no IE: title and pattern normalising (008 RegMatchTextChange), URL matching
    /// (020 SwitchIEWebbrowser.DoCheckURL), the selector-to-CSS step of the selector engine (003
    /// Utils.ConvertCssSelector) and the HtmlAgilityPack node path (020 NodePathBuilder).
    /// </summary>
    public class InternetExplorerTests
    {
        [Fact]
        public void IeTitlesLoseTheBrowserSuffixOnceAndPatternsKeepOnlyDotStar()
        {
            // The IEFrame caption of IE 9-11 and of IE 7-8, as SwitchIEWebbrowser reads it.
            string title = "百度一下，你就知道 - Internet Explorer";
            RegMatchTextChange.DoChangeTitleIE(ref title);
            Assert.Equal("百度一下，你就知道", title);
            RegMatchTextChange.DoChangeTitleIE(ref title);
            Assert.Equal("百度一下，你就知道", title);

            StringBuilder caption = new StringBuilder("About - Windows Internet Explorer");
            RegMatchTextChange.DoChangeBuildStringTitleIE(ref caption);
            Assert.Equal("About", caption.ToString());

            string pattern = "a(b)+c*d.*e.";
            RegMatchTextChange.ChangeText(ref pattern);
            Assert.Equal("a b  c d.*e ", pattern);
            StringBuilder builder = new StringBuilder("a(b)+c*d.*e.");
            RegMatchTextChange.ChangeStringBuildText(ref builder);
            Assert.Equal(pattern, builder.ToString());
        }

        [Fact]
        public void UrlsMatchWithoutSchemeAndTrailingSlashOrAsPattern()
        {
            SwitchIEWebbrowser switcher = new SwitchIEWebbrowser();
            Assert.True(switcher.DoCheckURL("https://www.baidu.com", "http://WWW.baidu.com/"));
            Assert.True(switcher.DoCheckURL("www.baidu.com", "https://www.baidu.com/index.html"));
            Assert.False(switcher.DoCheckURL("https://www.baidu.com/s", "https://www.bing.com/"));
        }

        [Fact]
        public void SelectorBecomesCssWithInnerTextApart()
        {
            string selector = @"[
              {""Type"":""normal"",""Name"":""div"",""Props"":[{""Name"":""id"",""Value"":""main"",""Pattern"":""="",""Accurate"":""true""},
                                                        {""Name"":""class"",""Value"":""box"",""Pattern"":""="",""Accurate"":""false""}]},
              {""Type"":""normal"",""Name"":""a"",""Props"":[{""Name"":""index"",""Value"":""2"",""Pattern"":""="",""Accurate"":""true""},
                                                      {""Name"":""class"",""Value"":""x  y"",""Pattern"":""="",""Accurate"":""true""},
                                                      {""Name"":""innerText"",""Value"":""下载"",""Pattern"":""="",""Accurate"":""true""},
                                                      {""Name"":""href"",""Value"":""/d"",""Pattern"":""="",""Accurate"":""true""}]}]";
            string innerText;
            string css = Utils.ConvertCssSelector(selector, out innerText);
            Assert.Equal("div#main a:nth-of-type(2)[class=\"x y\"][href=\"/d\"]", css);
            Assert.Equal("下载", innerText);
        }

        [Fact]
        public void LoaderRunsTheIePackageOnIEAction()
        {
            // The build's IE package (out/packages/IE: plugin.json naming IEAction in CYVARO.RPA.dll),
            // alone in a package root, loaded as the core server's provider loads it.
            string build = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../out/packages/IE/plugin.json"));
            string root = Path.Combine(Path.GetTempPath(), "cyvaro_ie_packages");
            Directory.CreateDirectory(Path.Combine(root, "IE"));
            File.Copy(build, Path.Combine(root, "IE", "plugin.json"), true);

            // As in the plugin process, a WPF type of CYVARO.RPA.dll has already failed to load under Mono
            // (so its exported types can't all be read) and no IE driver is registered yet.
            var drivers = CYVARO.RPA.Plugin.WebBrowser.WebBrowserManager.Info.ActionBase;
            drivers.RemoveAll(d => d.GuiType == CYVARO.RPA.WinAutomation.CommonUtility.eGuiType.IE);
            try { typeof(CYVARO.RPA.WebBrowser.Common.IActionBase).IsAssignableFrom(typeof(SwitchIEWebbrowser).Assembly.GetType("CYVARO.RPA.Plugin.GUI.DataCollectingManager")); }
            catch (TypeLoadException) { }

            var loader = new CYVARO.RPA.PluginLoader.PluginLoader();
            loader.Init(root, AppDomain.CurrentDomain.BaseDirectory);
            // BrowserAction picks a driver by its GuiType's name: eGuiType.IE (11) for "IE".
            Assert.Equal("{\"GuiType\":11}", loader.Run("IE", "GetActionBase", "{\"args\":{\"browserType\":\"IE\"}}"));
            Assert.NotNull(CYVARO.RPA.Plugin.WebBrowser.BrowserAction.GetActionBase(new CYVARO.RPA.WebBrowser.Common.BrowserParams { browserType = "IE" }));
            // No IE window here: the acquired tab does not exist.
            Assert.Equal("false", loader.Run("IE", "IsExistTab", "{}"));
        }

        [Fact]
        public void NodePathOfAnHtmlFileCountsSameNamedSiblings()
        {
            string file = Path.Combine(Path.GetTempPath(), "cyvaro_nodepath.html");
            File.WriteAllText(file, "<html><body><div id=\"main\"><ul><li>a</li><li>b</li></ul></div></body></html>");
            HtmlDocument document = new HtmlDocument();
            document.Load(file);
            HtmlNode second = document.DocumentNode.SelectSingleNode("//li[2]");

            MethodInfo getNodePath = typeof(SwitchIEWebbrowser).Assembly.GetType("NodePaths.NodePathBuilder")
                .GetMethod("GetNodePath", BindingFlags.Public | BindingFlags.Static);
            // The separator and the index and id formats come from the hidden string table, whose
            // stand-in gives back their numbers: separator 6418, index suffix 22722, id segment 22710.
            Assert.Equal("#document6418html6418body6418div6418ul6418li22722", getNodePath.Invoke(null, new object[] { second, false }));
            Assert.Equal("#document6418html6418body6418227106418ul6418li22722", getNodePath.Invoke(null, new object[] { second, true }));
        }
    }
}
