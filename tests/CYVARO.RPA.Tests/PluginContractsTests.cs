/*
 * Unit tests that check the plugin layer without a live browser or desktop: selector JSON parsing
 * and writing, the pattern matching helpers, the string comparisons chosen by name, and the choice
 * of browser driver. A Selector is built from a JSON array of steps, and each step exposes its
 * properties by name with an Enabled switch that decides whether ToString writes them out. The
 * driver test adds two RealProxy-backed IActionBase drivers to the shared
 * WebBrowserManager.Info.ActionBase list and lets BrowserAction.GetActionBase pick one. It then
 * removes both in finally, so the shared list is left as it was for other tests. Each
 * RecordingDriver keeps its own Calls list, which the assertions read in order.
 */
using CYVARO.RPA.Plugin.Core.CompareMode;
using CYVARO.RPA.Plugin.WebBrowser;
using CYVARO.RPA.WebBrowser.Common;
using CYVARO.RPA.WinAutomation.CommonUtility;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>The plugin contracts: pattern matching, the comparisons the drivers ask for by name.</summary>
    public class PluginContractsTests
    {
        /// <summary>
        /// Parses a two-step selector and reads a top-level string property and a nested object
        /// property. It then checks that the ToString output, parsed again, is written identically
        /// and keeps the property order type, tag, attrs in the second step.
        /// </summary>
        [Fact]
        public void Selector_ReadsStepsAndPropertiesAndWritesThemBack()
        {
            // The second step's attrs value is an object, not a string, and the nested-object
            // assertion below depends on that.
            string json = @"[
  { ""type"": ""window"", ""title"": ""百度一下，你就知道"", ""process"": ""chrome.exe"" },
  { ""type"": ""webctrl"", ""tag"": ""INPUT"", ""attrs"": { ""id"": ""kw"" } }
]";
            var selector = new Selector(json);

            Assert.Equal(2, selector.Count);
            Assert.Equal("window", selector[0].Selector);
            Assert.Equal("百度一下，你就知道", selector[0].Properties.Single(p => p.Name == "title").Value);
            // A nested object is kept as its JSON text.
            Assert.Equal("kw", JObject.Parse(selector[1].Properties.Single(p => p.Name == "attrs").Value).Value<string>("id"));

            // Parsing the written text and writing it again must give the same string, so any
            // reordering or dropping of properties in ToString shows up here.
            var again = new Selector(selector.ToString());
            Assert.Equal(selector.ToString(), again.ToString());
            Assert.Equal(new[] { "type", "tag", "attrs" }, again[1].Properties.Select(p => p.Name));
        }

        /// <summary>
        /// Only the type property survives once title is disabled. Reformatting with
        /// Formatting.None before comparing makes the check independent of the whitespace ToString
        /// emits.
        /// </summary>
        [Fact]
        public void Selector_LeavesOutADisabledProperty()
        {
            var selector = new Selector(@"[{ ""type"": ""window"", ""title"": ""记事本"" }]");
            selector[0].Properties.Single(p => p.Name == "title").Enabled = false;

            Assert.Equal(@"[{""type"":""window""}]", JArray.Parse(selector.ToString()).ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void PatternMatcher_MatchesRegexWildcardAndPlainText()
        {
            // A regex matches anywhere in the name, ignoring case.
            Assert.True(PatternMatcher.RegexMatch("百度一下, 你就知道 - Google Chrome", "^百度.*CHROME$"));
            Assert.False(PatternMatcher.RegexMatch("新标签页", "^百度"));
            // "*.txt" is no valid regex (nothing to repeat), so it falls back to the DOS wildcard.
            Assert.True(PatternMatcher.RegexMatch("report.txt", "*.txt"));
            Assert.False(PatternMatcher.RegexMatch("report.doc", "*.txt"));
            // FitsMask: an identical string matches without a regex; "?" takes one character.
            Assert.True(PatternMatcher.FitsMask("a+b", "a+b"));
            Assert.True(PatternMatcher.StrictMatchPattern("data1.csv", "data?.csv"));
            Assert.False(PatternMatcher.StrictMatchPattern("data12.csv", "data?.csv"));
            // An empty name never matches, even against a lone star.
            Assert.False(PatternMatcher.StrictMatchPattern("", "*"));
            // Many stars over a long text stay within the match buffers.
            Assert.True(PatternMatcher.StrictMatchPattern(new string('a', 40) + "b", "*a*a*a*a*a*a*a*a*b"));
        }

        [Fact]
        public void StrictMatchPattern_LeadingStarIgnoresCaseButOtherLiteralsDoNot()
        {
            // Taken together with the next line: case is ignored when the pattern starts with a
            // star, but the literal a at the start of the second pattern is compared
            // case-sensitively against A, so that match fails.
            Assert.True(PatternMatcher.StrictMatchPattern("A.TXT", "*.txt"));
            Assert.False(PatternMatcher.StrictMatchPattern("A.TXT", "a*.txt"));
        }

        /// <summary>
        /// Each pattern name selects an ICompareMode&lt;string&gt;. The first argument is the
        /// actual text and the second the expected or pattern text: regular finds the regex
        /// anywhere in the URL, and like finds a substring.
        /// </summary>
        [Fact]
        public void CormpareFactory_GivesTheComparisonNamedByThePattern()
        {
            ICompareMode<string> equal = CormpareFactory.GenerateStringMode("equal");
            Assert.True(equal.Compare("百度一下", "百度一下"));
            Assert.False(equal.Compare("百度一下，你就知道", "百度一下"));

            ICompareMode<string> regular = CormpareFactory.GenerateStringMode("regular");
            Assert.True(regular.Compare("https://www.baidu.com/s?wd=rpa", @"baidu\.com/s\?wd="));
            Assert.False(regular.Compare("https://www.bing.com/", @"baidu\.com"));

            ICompareMode<string> like = CormpareFactory.GenerateStringMode("like");
            Assert.True(like.Compare("百度一下，你就知道", "百度"));
            Assert.False(like.Compare("新标签页", "百度"));

            // No pattern means no condition: the drivers skip the check when they get null.
            Assert.Null(CormpareFactory.GenerateStringMode(""));
            // ZExplorer's default pattern "equla" compares as equal.
            Assert.False(CormpareFactory.GenerateStringMode("equla").Compare("ab", "a"));
        }
    
        /// <summary>
        /// Registers two recording drivers and asks for one by its name in upper case. It checks
        /// both the selection and the exact sequence of calls forwarded to the chosen driver; the
        /// other driver must see no call at all.
        /// </summary>
        [Fact]
        public void BrowserAction_PicksTheDriverByGuiTypeIgnoringCaseAndForwardsToIt()
        {
            var edge = new RecordingDriver(eGuiType.Edge);
            var sogou = new RecordingDriver(eGuiType.Sogou);
            // This list is static and shared by the whole test run, so the added entries have to
            // be removed whatever the outcome.
            var drivers = WebBrowserManager.Info.ActionBase;
            drivers.Add(edge.Driver);
            drivers.Add(sogou.Driver);
            try
            {
                // The upper-case browserType must still select the driver whose GuiType matches.
                // The recorder logs the forwarded GetActionBase call with the params written as
                // their browserType.
                BrowserAction action = BrowserAction.GetActionBase(new BrowserParams { browserType = "SOGOU" });
                Assert.Equal("GetActionBase(SOGOU)", sogou.Calls.Single());

                // The recorder returns the method name for string-returning calls, so this return
                // value proves that the call reached this driver and that its result came back
                // unchanged.
                Assert.Equal("Navigate", action.Navigate("https://www.sogou.com/", 3000));
                action.GetCookies("https://www.sogou.com/", "SUID");
                // Each call brings the driver's tab to the front first; GetCookies asks for all cookies.
                Assert.Equal(new[] { "Active()", "Navigate(https://www.sogou.com/,3000)", "Active()", "GetCookies(https://www.sogou.com/,)" },
                    sogou.Calls.Skip(1));
                Assert.Empty(edge.Calls);
                // A browser name with no registered driver gives null rather than throwing.
                Assert.Null(BrowserAction.GetActionBase(new BrowserParams { browserType = "Opera" }));
            }
            finally
            {
                // By reference: List.Remove asks the proxies' Equals, which the recording drivers answer false.
                drivers.RemoveAll(d => ReferenceEquals(d, edge.Driver) || ReferenceEquals(d, sogou.Driver));
            }
        }

        /// <summary>A browser driver that answers its GuiType and writes down every other call.</summary>
        private class RecordingDriver : RealProxy
        {
            private readonly eGuiType guiType;
            public readonly List<string> Calls = new List<string>();
            public readonly IActionBase Driver;

            /// <summary>
            /// RealProxy over the IActionBase interface. GetTransparentProxy yields an object that
            /// implements the interface and routes every member call into Invoke below.
            /// </summary>
            public RecordingDriver(eGuiType guiType) : base(typeof(IActionBase))
            {
                this.guiType = guiType;
                Driver = (IActionBase)GetTransparentProxy();
            }

            /// <summary>
            /// The GuiType getter is answered from the field and is not recorded. Lookups that read
            /// GuiType therefore leave Calls untouched, which lets the edge driver's Calls stay
            /// empty.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                object result = null;
                if (call.MethodName == "get_GuiType")
                    result = guiType;
                else
                {
                    // Logs the method name and its in-arguments joined by commas. A BrowserParams
                    // argument is written as its browserType, and a null argument prints as
                    // nothing, hence the trailing comma in the GetCookies entry.
                    Calls.Add(call.MethodName + "(" + string.Join(",", call.InArgs.Select(a => a is BrowserParams p ? p.browserType : a)) + ")");
                    var returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                    // GetActionBase returns the proxy itself, so the caller keeps talking to this
                    // recorder. String methods return their own name, other value types return
                    // their default (for example false for bool, 0 for int), and reference types
                    // and void get null.
                    result = call.MethodName == "GetActionBase" ? Driver
                        : returnType == typeof(string) ? call.MethodName
                        : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
                }
                // A ReturnMessage with no out-arguments hands the result back through the proxy to
                // the caller.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }
    }
}
