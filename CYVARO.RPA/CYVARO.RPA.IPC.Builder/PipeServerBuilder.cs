using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml;
using CYVARO.RPA.IPC.Config;

namespace CYVARO.RPA.IPC.Builder
{
    /// <summary>
    /// What a server is built from: the binding settings, the address, the contracts served there
    /// and the single service instance that answers them.
    /// </summary>
    public class PipeServerBuilder
    {
        /// <summary>
        /// No argument is checked here; a null contracts list first fails when
        /// ServerGenerator.Generate walks it.
        /// </summary>
        public PipeServerBuilder(IServiceConfig config, string address, List<Type> contracts, object service)
        {
            Config = config;
            Address = address;
            Contracts = contracts;
            Service = service;
        }

        public IServiceConfig Config { get; }
        public string Address { get; }
        public List<Type> Contracts { get; }
        public object Service { get; }

        /// <summary>
        /// All settings come from config except two fixed ones. Security is None, and the reader
        /// quotas are Max, which lifts the default limits on string, array and depth sizes.
        /// </summary>
        internal static NetNamedPipeBinding CreateBinding(IServiceConfig config)
        {
            return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
            {
                CloseTimeout = config.CloseTimeout,
                OpenTimeout = config.OpenTimeout,
                SendTimeout = config.SendTimeout,
                ReceiveTimeout = config.ReceiveTimeout,
                TransferMode = config.TransferMode,
                TransactionFlow = config.TransactionFlow,
                MaxBufferPoolSize = config.MaxBufferPoolSize,
                MaxBufferSize = config.MaxBufferSize,
                MaxConnections = config.MaxConnections,
                MaxReceivedMessageSize = config.MaxReceivedMessageSize,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max
            };
        }
    }
}
