// The command Tentacle takes, Base64-encoded JSON, as its first argument (read by CommandReactor).
namespace CYVARO.RPA.Bot.Contracts.Tools.ZTentacles
{
    public class ZTentacleCommand
    {
        /// <summary>ReportScreen, DisconnectSession or UpdateDisplaySetting.</summary>
        public string Action { get; set; }

        /// <summary>The ZServer REST service's base address.</summary>
        public string ZServer { get; set; }

        /// <summary>Deserialized as a JToken; a ScreenInfo for the display commands.</summary>
        public object Payload { get; set; }
    }
}
