/*
 * Settable holder for a filter's two criteria, on flag, integer operator and column.
 */
namespace CYVARO.RPA.Plugin.Excel
{
    public class FilterRule
    {
        public string Criteria1 { get; set; }
        public string Criteria2 { get; set; }
        public bool On { get; set; }
        public int Operator { get; set; }
        public string Column { get; set; }

        /// <summary>
        /// Properties start null, false or zero until assigned.
        /// </summary>
        public FilterRule() { }
    }
}
