/*
 * Holds a selector as an ordered list of SelectorItem entries and converts it to and from JSON.
 * The string constructor parses a JSON array and adds one enabled item per object. ToString writes
 * back only the enabled items, and each item contributes only its enabled properties. The base
 * GetElements finds nothing; resolving elements is left to an override.
 */
namespace CYVARO.RPA
{
    using CYVARO.RPA.Plugin.GUI.Commons;
    using CYVARO.RPA.WinAutomation.CommonUtility;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public class Selector : List<SelectorItem>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Selector()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Selector(string json)
        {
            // JArray.Parse throws unless the text is a JSON array, and the cast throws
            // InvalidCastException for any element that is not an object.
            foreach (JToken selectorJson in JArray.Parse(json))
            {
                SelectorItem item = new SelectorItem((JObject) selectorJson);
                item.Enabled = true;
                this.Add(item);
            }
        }

        /// <summary>
        /// The shape the plugin nodes call, base(json, null); nothing passes a second argument
        /// other than null, so it is not read.
        /// </summary>
        public Selector(string json, object context) : this(json)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual IGuiNode[] GetElements(IGuiNode fromElement = null, int maxresults = 1)
        {
            // Both parameters are ignored here, so callers get zero matches unless a subclass
            // overrides this.
            return new IGuiNode[0];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            List<JObject> elements = new List<JObject>();
            foreach (SelectorItem si in this.ToList<SelectorItem>())
            {
                if (si.Enabled)
                {
                    // Disabled items are dropped. For example, [{"a":"1"},{"b":"2"}] with the
                    // second item disabled is written as [{"a":"1"}].
                    elements.Add(si.json);
                }
            }
            return new JArray(elements).ToString();
        }
    }
}
