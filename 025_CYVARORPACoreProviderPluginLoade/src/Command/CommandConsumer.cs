using System;
using System.Collections.Concurrent;
using System.Threading;
using CYVARO.RPA.Core.Log;

namespace CYVARO.RPA.Core.Provider.PluginLoaderProvider.Command
{
    /// <summary>
    /// Runs the queued commands one after another on one STA thread (plugins drive windows).
    /// </summary>
    public class CommandConsumer
    {
        private readonly ILogger m_Logger;
        /// <summary>
        /// Unbounded FIFO queue, so Add never blocks the caller.
        /// </summary>
        private readonly BlockingCollection<ConcreteCommand> m_Commands = new BlockingCollection<ConcreteCommand>();

        public CommandConsumer(ILogger aLogger)
        {
            m_Logger = aLogger;
            // Background, so it never keeps the process alive; nothing completes the queue, so
            // this thread runs until exit.
            var thread = new Thread(Consume) { IsBackground = true, Name = "[RPA Plugin command consumer]" };
            // Must come before Start; the apartment cannot be changed once the thread runs.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public void Add(ConcreteCommand aCommand)
        {
            m_Commands.Add(aCommand);
        }

        private void Consume()
        {
            foreach (var command in m_Commands.GetConsumingEnumerable())
            {
                try
                {
                    // ExecuteWithResult rethrows after recording the error for its reader;
                    // catching here keeps the following commands running.
                    command.ExecuteWithResult();
                }
                catch (Exception e)
                {
                    m_Logger.LogError($"command {command.GetType().Name} {command.PackagePath}", e);
                }
            }
        }
    }
}
