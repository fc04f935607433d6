namespace CYVARO.RPA.Core.Common
{
    /// <summary>
    /// The answer a provider gives instead of a plugin result when it cannot run the call.
    /// </summary>
    public class ApiResponse
    {
        public ApiResponse(string code, string message, string info, string data)
        {
            Code = code;
            Message = message;
            Info = info;
            Data = data;
        }

        public string Code { get; set; }
        public string Message { get; set; }
        public string Info { get; set; }
        public string Data { get; set; }
    }
}
