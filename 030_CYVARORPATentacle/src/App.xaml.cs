/*
 * Starts the WPF application by parsing the first command-line argument into the shared command
 * before normal startup runs; any startup exception is logged and swallowed.
 */
using System;
using System.Linq;
using System.Windows;

using Logging = CYVARO.RPA.Bot.Common.Logging;

namespace CYVARO.RPA.Tentacle
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            Logging.Logger.Info("OnStartup");
            try
            {
                CommandReactor.TryParseCommand(e.Args.FirstOrDefault());
                base.OnStartup(e);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("OnStartup EX: " + ex.ToString());
            }
        }
    }
}
