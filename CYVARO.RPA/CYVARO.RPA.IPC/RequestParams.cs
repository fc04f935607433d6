using System.Runtime.Serialization;

namespace CYVARO.RPA.IPC
{
    public interface IRequestParams
    {
        string Parameters { get; set; }
    }

    [DataContract]
    public class RequestParams : IRequestParams
    {
        [DataMember]
        public string Parameters { get; set; }
    }

    /// <summary>
    /// A request naming the action the receiver runs with Parameters.
    /// </summary>
    [DataContract]
    public class RequestActionParams : RequestParams
    {
        [DataMember]
        public string Action { get; set; }
    }
}
