using System.ServiceModel;

namespace CYVARO.RPA.IPC.Builder
{
    /// <summary>
    /// Builds a WCF service host from a PipeServerBuilder.
    /// </summary>
    public class ServerGenerator
    {
        public static ServerGenerator Instance { get; } = new ServerGenerator();

        public IServer Generate(PipeServerBuilder builder)
        {
            // A host built from an instance uses that one object for every call on every contract.
            var host = new ServiceHost(builder.Service);
            var binding = PipeServerBuilder.CreateBinding(builder.Config);
            foreach (var contract in builder.Contracts)
            {
                var endpoint = host.AddServiceEndpoint(contract, binding, builder.Address);
                // Applied per endpoint while the description can still change, so it has to run
                // before Open.
                KnownTypesBehavior.Apply(endpoint.Contract);
            }
            return new PipeServer(host);
        }

        private class PipeServer : IServer
        {
            private readonly ServiceHost host;

            public PipeServer(ServiceHost host)
            {
                this.host = host;
            }

            public void Open()
            {
                host.Open();
            }

            public void Close()
            {
                // Close throws on a faulted host, so that host is aborted instead.
                if (host.State == CommunicationState.Faulted)
                    host.Abort();
                else
                    host.Close();
            }
        }
    }
}
