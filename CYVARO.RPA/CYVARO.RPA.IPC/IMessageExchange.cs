using System.ServiceModel;

namespace CYVARO.RPA.IPC
{
    /// <summary>
    /// The one contract served on every net.pipe endpoint: Pending is a ping, Request carries one
    /// message. The parameter and result travel as their concrete types (known types below).
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(RequestParams))]
    [ServiceKnownType(typeof(RequestActionParams))]
    [ServiceKnownType(typeof(ResponseResult))]
    public interface IMessageExchange
    {
        [OperationContract]
        void Pending();

        [OperationContract]
        IResponseResult Request(IRequestParams request);
    }
}
