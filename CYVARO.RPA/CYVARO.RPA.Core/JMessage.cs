namespace CYVARO.RPA.Core
{
    /// <summary>
    /// A message answer: Code 0 is success, 1 failure. (In CYVARO.RPA.Core, so that the
    /// providers' namespace finds it before 020's CYVARO.RPA.JMessage, which has other fields.)
    /// </summary>
    public class JMessage
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public string Info { get; set; }
    }
}
