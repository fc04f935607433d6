using CYVARO.RPA.Plugin.Core.CompareMode;
using Newtonsoft.Json.Linq;
using System.Linq;
using Xunit;

namespace CYVARO.RPA.Tests
{
    /// <summary>The plugin contracts: pattern matching, the comparisons the drivers ask for by name.</summary>
    public class PluginContractsTests
    {
        [Fact]
        public void Selector_ReadsStepsAndPropertiesAndWritesThemBack()
        {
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

            var again = new Selector(selector.ToString());
            Assert.Equal(selector.ToString(), again.ToString());
            Assert.Equal(new[] { "type", "tag", "attrs" }, again[1].Properties.Select(p => p.Name));
        }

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
            Assert.False(PatternMatcher.StrictMatchPattern("", "*"));
        }

        [Fact]
        public void StrictMatchPattern_LeadingStarIgnoresCaseButOtherLiteralsDoNot()
        {
            Assert.True(PatternMatcher.StrictMatchPattern("A.TXT", "*.txt"));
            Assert.False(PatternMatcher.StrictMatchPattern("A.TXT", "a*.txt"));
        }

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
    }
}
