using System;

namespace CYVARO.RPA.Plugin.Core.CompareMode
{
    /// <summary>比较方式: Compare(actual, expected), e.g. a tab's title against the title asked for.</summary>
    public interface ICompareMode<T>
    {
        bool Compare(T source, T target);
    }

    /// <summary>
    /// Makes the string comparison a selector property or an Acquire call names by its pattern:
    /// "equal" (the same text), "regular" (a regular expression, through PatternMatcher.RegexMatch,
    /// which ignores case and falls back to DOS wildcards), "like" (the text contains it). An empty
    /// pattern means "no condition" and gives null; any other name compares as "equal".
    /// </summary>
    public static class CormpareFactory
    {
        public static ICompareMode<string> GenerateStringMode(string mode)
        {
            if (string.IsNullOrEmpty(mode))
                return null;
            switch (mode.ToLower())
            {
                case "regular":
                    return new RegularMode();
                case "like":
                    return new LikeMode();
                default:
                    return new EqualMode();
            }
        }

        private class EqualMode : ICompareMode<string>
        {
            public bool Compare(string source, string target) => string.Equals(source, target);
        }

        private class RegularMode : ICompareMode<string>
        {
            public bool Compare(string source, string target) => PatternMatcher.RegexMatch(source, target);
        }

        private class LikeMode : ICompareMode<string>
        {
            public bool Compare(string source, string target) => source != null && target != null && source.Contains(target);
        }
    }
}
