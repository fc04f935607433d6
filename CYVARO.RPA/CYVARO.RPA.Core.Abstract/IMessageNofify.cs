using System.Threading.Tasks;
using CYVARO.RPA.Core.Common.JsonRPC;

namespace CYVARO.RPA.Core.Abstract
{
    /// <summary>
    /// Carries the plugins' messages on to the engine and the object factory (set by the core
    /// server on the provider).
    /// </summary>
    public interface IMessageNofify
    {
        Task<JsonRpcResponse> NotifyEngineAndWaitReturn(string anAction, string aParam);

        Task<string> NotifyFactoryAndWaitReturn(string anAction, string aParam);
    }
}
