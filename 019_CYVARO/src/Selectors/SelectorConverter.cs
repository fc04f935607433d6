using Newtonsoft.Json.Linq;

namespace Selectors
{
    /// <summary>
    /// Turns a selector (a JSON array of levels) into the token the page script queries with: each
    /// level that holds an entry of the given name ("selector-data" or "selector") gives that entry,
    /// the other levels are passed as they are.
    /// </summary>
    public static class SelectorConverter
    {
        public static JToken ToToken(string selector, string name)
        {
            var levels = new JArray();
            foreach (var level in JArray.Parse(selector))
                levels.Add(level is JObject o && o[name] != null ? o[name] : level);
            return levels;
        }
    }
}
