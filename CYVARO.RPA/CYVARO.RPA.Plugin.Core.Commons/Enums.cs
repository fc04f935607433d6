namespace CYVARO.RPA.Plugin.Core.Commons
{
    /// <summary>Element kinds the IE plugin names by text (IEAction compares the control type with it).</summary>
    public enum uiMode
    {
        IFrame,
    }

    /// <summary>The scroll keys of the IE plugin's Scroll JSON ("x", "y").</summary>
    public enum ScrollDirection
    {
        x,
        y,
    }

    /// <summary>匹配方式 a selector property carries; its name is what CormpareFactory reads.</summary>
    public enum Pattern
    {
        like,
    }

    public static class PatternExtension
    {
        /// <summary>The pattern's text as the selectors carry it, e.g. "like".</summary>
        public static string GetPatternAttribute(this Pattern pattern)
        {
            return pattern.ToString();
        }
    }
}
