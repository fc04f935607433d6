using System.Threading;
using System.Threading.Tasks;

namespace CYVARO.RPA.Core.Abstract
{
    /// <summary>
    /// How the core server runs plugins: in process, in an AppDomain per package folder or in the
    /// plugin process (025's providers).
    /// </summary>
    public interface IPluginLoaderProvider
    {
        IMessageNofify MessageNofify { get; set; }

        Task PluginLoaderDispose(string aPackagePath, CancellationToken aCancellationToken = default);

        Task<object> PluginLoaderInit(string aPackagePath, string anInstallationPath = "", CancellationToken aCancellationToken = default);

        /// <summary>
        /// aTimeOut has no unit in its name and defaults to -1, while the ByClient calls take
        /// aTimeOutSecond with no default; check the provider before passing a number.
        /// </summary>
        Task<object> PluginLoaderRun(string aPackagePath, string aPluginName, string anAction, string aJsonParam,
            CancellationToken cancellationToken = default, int aTimeOut = -1, bool anIsNeedCancel = true);

        Task<object> PluginLoaderRunByClient(string aPackagePath, string aPluginName, string anAction, string aJsonParam,
            int aTimeOutSecond, CancellationToken cancellationToken = default);

        /// <summary>
        /// Same parameters as PluginLoaderRunByClient; only the STA in the name tells the two
        /// apart.
        /// </summary>
        Task<object> PluginLoaderRunByClientSTA(string aPackagePath, string aPluginName, string anAction, string aJsonParam,
            int aTimeOutSecond, CancellationToken cancellationToken = default);

        Task PluginLoaderSetParam(string aPackagePath, string aParam, CancellationToken aCancellationToken = default);
    }
}
