namespace CYVARO.RPA.Plugin.Core.Commons
{
    /// <summary>
    /// 统一的属性对象: one property of a selector step, e.g. {Name "title", Value "首页",
    /// Pattern "equal", Accurate "true"}. Accurate is kept as the text "true"/"false".
    /// </summary>
    public class Props
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Pattern { get; set; }
        public string Accurate { get; set; }

        /// <summary>Equal when all four texts are equal (SelectorProps compares its steps' props with it).</summary>
        public override bool Equals(object obj)
        {
            return obj is Props other && Name == other.Name && Value == other.Value
                && Pattern == other.Pattern && Accurate == other.Accurate;
        }

        public override int GetHashCode()
        {
            return (Name ?? "").GetHashCode() ^ (Value ?? "").GetHashCode();
        }
    }
}
