using System;
using System.ServiceModel;

namespace CYVARO.RPA.IPC.Config
{
    /// <summary>
    /// Settings of a net.pipe binding.
    /// </summary>
    public interface IServiceConfig
    {
        TimeSpan CloseTimeout { get; set; }
        TimeSpan OpenTimeout { get; set; }
        TimeSpan SendTimeout { get; set; }
        TimeSpan ReceiveTimeout { get; set; }
        TransferMode TransferMode { get; set; }
        bool TransactionFlow { get; set; }
        TransactionProtocol TransactionProtocol { get; set; }
        long MaxBufferPoolSize { get; set; }
        int MaxBufferSize { get; set; }
        int MaxConnections { get; set; }
        long MaxReceivedMessageSize { get; set; }

        /// <summary>
        /// Root of the plugin services' addresses; a service's address is this plus its name.
        /// </summary>
        string BasePipeAddress();
    }

    /// <summary>
    /// net.pipe settings. TransferMode is Streamed: it is the mode that also runs under Mono.
    /// </summary>
    public class PipeConfig : IServiceConfig
    {
        private const string BaseAddress = "net.pipe://localhost/SZ_RPAService/";

        /// <summary>
        /// Settings of the browser plugins' service calls.
        /// </summary>
        public static IServiceConfig DefaultPipe { get; } = new PipeConfig();

        /// <summary>
        /// Settings of the plugin process pipe (004 and the parent's IPCServer/IPCClient).
        /// </summary>
        public static IServiceConfig DefaultPipeAsync { get; } = new PipeConfig();

        public TimeSpan CloseTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan OpenTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan SendTimeout { get; set; } = TimeSpan.FromMinutes(10);
        public TimeSpan ReceiveTimeout { get; set; } = TimeSpan.FromMinutes(10);
        public TransferMode TransferMode { get; set; } = TransferMode.Streamed;
        public bool TransactionFlow { get; set; }
        public TransactionProtocol TransactionProtocol { get; set; } = TransactionProtocol.Default;
        public long MaxBufferPoolSize { get; set; } = 524288;
        public int MaxBufferSize { get; set; } = 65536;
        public int MaxConnections { get; set; } = 10;
        public long MaxReceivedMessageSize { get; set; } = Int32.MaxValue;

        public string BasePipeAddress()
        {
            return BaseAddress;
        }
    }
}
