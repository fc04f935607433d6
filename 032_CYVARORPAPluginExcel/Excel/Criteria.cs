namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>
    /// 筛选条件中的一项：比较方式（=、&lt;&gt;、&gt;、&gt;=、&lt;、&lt;=、包含、不包含、开头是、结尾是）与比较值。
    /// </summary>
    public class Criteria
    {
        /// <summary>
        /// An operator ConditionJudgment does not list makes this criterion false.
        /// </summary>
        public string Operator { get; set; }
        public string Value { get; set; }
    }
}
