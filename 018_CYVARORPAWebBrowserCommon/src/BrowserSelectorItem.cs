using System.Linq;
using Newtonsoft.Json.Linq;

namespace CYVARO.RPA.WebBrowser.Common
{
    /// <summary>
    /// Converts between the two forms a web selector is kept in: the older flat form, one object per
    /// step with its properties as fields ({"tagName": "div", "id": "main", "cssSelector": ...}), and the
    /// step form the browser extensions match and SelectorProps reads ({"name": "div", "props":
    /// [{"name", "value", "pattern", "accurate"}]}). The browser name the callers pass is not read: every
    /// extension takes the same form.
    /// </summary>
    public static class BrowserSelectorItem
    {
        /// <summary>The selector's steps in step form, each property matched with mode ("equal",
        /// "regular"); steps already in step form keep their props and take the mode.</summary>
        public static JToken GetAllSelectorJson(string selector, string browserName, string mode)
        {
            var steps = new JArray();
            foreach (JObject step in JArray.Parse(selector).OfType<JObject>())
            {
                var props = step.GetValue("props", System.StringComparison.OrdinalIgnoreCase) as JArray;
                string name = props != null ? (string)step.GetValue("name", System.StringComparison.OrdinalIgnoreCase) : (string)step["tagName"];
                var stepProps = props != null
                    ? new JArray(props.OfType<JObject>().Select(p => { var c = (JObject)p.DeepClone(); c["pattern"] = mode; return c; }))
                    : new JArray(step.Properties().Where(p => p.Name != "tagName").Select(p => new JObject
                        { ["name"] = p.Name, ["value"] = p.Value.ToString(), ["pattern"] = mode, ["accurate"] = "true" }));
                steps.Add(new JObject { ["name"] = name, ["props"] = stepProps });
            }
            return steps;
        }

        /// <summary>Steps in step form (e.g. a serialized List&lt;SelectorProps&gt;) back in the flat form,
        /// with only their accurate properties.</summary>
        public static string GetAllSelectorItem(JToken selector, string browserName)
        {
            var steps = new JArray();
            foreach (JObject step in selector.OfType<JObject>())
            {
                var flat = new JObject { ["tagName"] = (string)step.GetValue("name", System.StringComparison.OrdinalIgnoreCase) };
                foreach (JObject p in (step.GetValue("props", System.StringComparison.OrdinalIgnoreCase) as JArray ?? new JArray()).OfType<JObject>())
                {
                    if ((string)p.GetValue("accurate", System.StringComparison.OrdinalIgnoreCase) != "false")
                        flat[(string)p.GetValue("name", System.StringComparison.OrdinalIgnoreCase)] = (string)p.GetValue("value", System.StringComparison.OrdinalIgnoreCase);
                }
                steps.Add(flat);
            }
            return steps.ToString();
        }
    }
}
