// Stand-in for Topshelf.dll: HostFactory.Run takes the host configuration and, as Topshelf does when the
// program is started from a console, runs the service there until Control+C, then stops it. The
// install, recovery and start-mode settings are kept, but with no Windows service manager here they are
// handed to nothing (the install command is not stood in for, so AfterInstall never runs).
using System;
using System.Collections.Generic;
using System.Threading;

namespace Topshelf
{
    public enum TopshelfExitCode
    {
        Ok = 0,
    }

    public static class HostFactory
    {
        public static TopshelfExitCode Run(Action<HostConfigurator> configureCallback)
        {
            var configurator = new HostConfigurator();
            configureCallback(configurator);
            return configurator.RunInConsole();
        }
    }

    public class HostSettings
    {
        public string ServiceName { get; internal set; }
        public string DisplayName { get; internal set; }
        public string Description { get; internal set; }
    }

    public class InstallHostSettings : HostSettings
    {
    }

    public class HostConfigurator
    {
        private readonly InstallHostSettings settings = new InstallHostSettings();
        private readonly List<Action<InstallHostSettings>> afterInstall = new List<Action<InstallHostSettings>>();
        private readonly ServiceRecoveryConfigurator recovery = new ServiceRecoveryConfigurator();
        private bool startAutomatically;
        private Func<HostSettings, Action> service; // starts the service, gives back its stop

        public void SetServiceName(string name) => settings.ServiceName = name;
        public void SetDisplayName(string name) => settings.DisplayName = name;
        public void SetDescription(string description) => settings.Description = description;
        public void StartAutomatically() => startAutomatically = true;
        public void AfterInstall(Action<InstallHostSettings> callback) => afterInstall.Add(callback);
        public void EnableServiceRecovery(Action<ServiceRecoveryConfigurator> configure) => configure(recovery);

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var svc = new ServiceConfigurator<T>();
            configure(svc);
            service = s =>
            {
                T instance = svc.Factory(s);
                svc.Start(instance);
                return () => svc.Stop(instance);
            };
        }

        internal TopshelfExitCode RunInConsole()
        {
            Console.WriteLine("Configuration Result:");
            Console.WriteLine("[Success] Name {0}", settings.ServiceName);
            Console.WriteLine("[Success] DisplayName {0}", settings.DisplayName);
            Console.WriteLine("[Success] Description {0}", settings.Description);
            Console.WriteLine("[Success] ServiceName {0}", settings.ServiceName);
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; stopped.Set(); };
            Action stop = service(settings);
            Console.WriteLine("The {0} service is now running, press Control+C to exit.", settings.ServiceName);
            stopped.WaitOne();
            Console.WriteLine("Control+C detected, attempting to stop service.");
            stop();
            Console.WriteLine("The {0} service has stopped.", settings.ServiceName);
            // This stub's Run always returns Ok. Topshelf's TopshelfExitCode also has codes for
            // runs that fail.
            return TopshelfExitCode.Ok;
        }
    }

    public class ServiceConfigurator<T> where T : class
    {
        internal Func<HostSettings, T> Factory;
        internal Action<T> Start = s => { };
        internal Action<T> Stop = s => { };

        public ServiceConfigurator<T> ConstructUsing(Func<HostSettings, T> factory) { Factory = factory; return this; }
        public ServiceConfigurator<T> WhenStarted(Action<T> start) { Start = start; return this; }
        public ServiceConfigurator<T> WhenStopped(Action<T> stop) { Stop = stop; return this; }
    }

    /// <summary>The recovery actions Windows would take when the service fails, in order.</summary>
    public class ServiceRecoveryConfigurator
    {
        private readonly List<string> actions = new List<string>();

        public ServiceRecoveryConfigurator RestartService(TimeSpan delay) { actions.Add("restart service after " + delay); return this; }
        public ServiceRecoveryConfigurator RestartComputer(TimeSpan delay, string message) { actions.Add("restart computer after " + delay + ": " + message); return this; }
    }
}
