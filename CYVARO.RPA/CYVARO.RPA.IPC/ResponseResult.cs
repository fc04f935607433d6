using System.Runtime.Serialization;

namespace CYVARO.RPA.IPC
{
    public interface IResponseResult
    {
        string Result { get; set; }
    }

    /// <summary>
    /// Only Result is serialized; the interface cannot cross the wire, but this type can.
    /// </summary>
    [DataContract]
    public class ResponseResult : IResponseResult
    {
        [DataMember]
        public string Result { get; set; }
    }
}
