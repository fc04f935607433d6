/*
 * Keeps a plugin process alive by polling it from a background task every half second.
 * KeepLiveMonitor creates a fresh cancellation source and starts the loop, and StopLiveMonitor
 * cancels it. The facade supplies the current process id, the process lookup, and the restart with
 * its stored start argument.
 */
using CYVARO.RPA.Core.Log;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CYVARO.RPA.Core.Provider.PluginLoaderProvider.PluginProcess
{
    class PluginProcessMonitor
    {
        PluginProcessFacade facade;
        CancellationTokenSource tokenKeepLive;
        Task task;
        public PluginProcessMonitor(PluginProcessFacade facade)
        {
            this.facade = facade;
        }
        public void KeepLiveMonitor()
        {
            tokenKeepLive = new CancellationTokenSource();
           KeepLiveMonitor(tokenKeepLive);
        }

        public void StopLiveMonitor()
        {
            // Null-conditional, so stopping before any start does nothing.
            tokenKeepLive?.Cancel(); 
        }

        private void KeepLiveMonitor(CancellationTokenSource cts)
        {
            if (cts == null)
            {
                throw new NullReferenceException("CancellationTokenSource cannot be null!");
            }
            task = new Task((tokenObj) =>
              {
                  var cancelTokenObj = tokenObj as CancellationTokenSource;
                  while (!cancelTokenObj.IsCancellationRequested)
                  {
                      // An id of zero or less means no process is tracked, so that pass only
                      // sleeps.
                      if (facade.CurrentPluginProcessId > 0)
                      {
                          try
                          {
                              cancelTokenObj.Token.ThrowIfCancellationRequested();
                              // Only an exception from the lookup counts as the process being
                              // gone. The returned process is not inspected.
                              var _process = facade.GetProcessByPid(facade.CurrentPluginProcessId);
                          }
                          catch
                          {
                              cancelTokenObj.Token.ThrowIfCancellationRequested();
                              facade.ClearProcessStatus();
                              try
                              {
                                  // Errors from the restart are swallowed so that the polling loop
                                  // keeps running.
                                  facade.Start(facade.PluginProcessStartArg, false);
                              }
                              catch
                              {

                              }
                          }
                      }
                      Thread.Sleep(500);
                  }
              }, cts, cts.Token);

            task.Start();
        }
    }
}
