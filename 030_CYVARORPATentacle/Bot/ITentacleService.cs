// The ZServer REST service Tentacle reports to, through Refit. The server is not in the repo, so the
// routes are named here.
using System.Collections.Generic;
using System.Threading.Tasks;

using CYVARO.RPA.Bot.Contracts.States.OsStates;

using Refit;

namespace CYVARO.RPA.Bot.Contracts.Services
{
    public interface ITentacleService
    {
        [Post("/api/tentacle/screen-info")]
        Task<TentacleResult> UpdateScreenInfo([Body] ScreenInfo screenInfo);

        [Post("/api/tentacle/display-setting")]
        Task UpdateDisplaySetting([Body] ScreenInfo screenInfo);

        [Post("/api/tentacle/keep-session-logs")]
        Task ReportKeepSessionLogs([Body] IList<string> logs);
    }

    /// <summary>The server's answer to UpdateScreenInfo.</summary>
    public class TentacleResult
    {
        public bool IsSuccess { get; set; }
    }
}
