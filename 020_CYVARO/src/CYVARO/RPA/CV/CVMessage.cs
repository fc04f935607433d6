/*
 * Carries a status string, a message string and an untyped result object.
 */
namespace CYVARO.RPA.CV
{
    public class CVMessage
    {
        public string status { get; set; }
        public string message { get; set; }
        public object result { get; set; }
    }
}
