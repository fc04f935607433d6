using System;
using CYVARO.RPA.Core.Log;

namespace CYVARO.RPA.Core.Common.Generic
{
    /// <summary>
    /// A new AppDomain (same base folder and configuration as this one) holding one T created
    /// in it; Instance is its proxy, Unload drops the domain.
    /// </summary>
    public class IndeedAppDomain<T> where T : MarshalByRefObject
    {
        private readonly AppDomain domain;

        public IndeedAppDomain(ILogger logger)
        {
            DomainName = $"PluginLoader_{Guid.NewGuid():N}";
            var setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            domain = AppDomain.CreateDomain(DomainName, null, setup);
            Instance = (T)domain.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
            logger.LogDebug($"AppDomain: {DomainName} created");
        }

        public string DomainName { get; }

        public T Instance { get; }

        public void Unload()
        {
            AppDomain.Unload(domain);
        }
    }
}
