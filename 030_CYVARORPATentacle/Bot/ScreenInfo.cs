// The primary screen's physical size and scale, as Tentacle reports and sets it.
namespace CYVARO.RPA.Bot.Contracts.States.OsStates
{
    public record ScreenInfo
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public double Scale { get; set; }
    }
}
