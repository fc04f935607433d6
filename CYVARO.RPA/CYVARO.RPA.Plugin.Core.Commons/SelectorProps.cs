using System.Collections.Generic;
using System.Linq;

namespace CYVARO.RPA.Plugin.Core.Commons
{
    /// <summary>
    /// 选择器的一步: the element's Type ("normal"...), its tag Name and its Props. A selector is a
    /// List&lt;SelectorProps&gt; from the window down to the element.
    /// </summary>
    public class SelectorProps
    {
        public string Type { get; set; }
        public string Name { get; set; }
        public List<Props> Props { get; set; }

        /// <summary>
        /// Two steps are the same when Type, Name and every prop match, in order; the operators'
        /// GetSameParentsProps finds the common leading steps of several selectors with it.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is SelectorProps other) || Type != other.Type || Name != other.Name)
                return false;
            if (Props == null || other.Props == null)
                return Props == other.Props;
            return Props.SequenceEqual(other.Props);
        }

        public override int GetHashCode()
        {
            return (Type ?? "").GetHashCode() ^ (Name ?? "").GetHashCode();
        }
    }
}
