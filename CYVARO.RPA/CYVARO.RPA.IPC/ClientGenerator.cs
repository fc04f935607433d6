using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using CYVARO.RPA.IPC.Builder;
using CYVARO.RPA.IPC.Config;

namespace CYVARO.RPA.IPC
{
    /// <summary>
    /// Builds a WCF channel to an address with the given binding settings. In CYVARO.RPA.IPC, where
    /// the browser plugins' service connections (005, 009, 021, 024) find it.
    /// </summary>
    public class ClientGenerator
    {
        public static ClientGenerator Instance { get; } = new ClientGenerator();

        public IClient<T> Generate<T>(IServiceConfig config, string address)
        {
            return new PipeClient<T>(new ChannelProxy<T>(() =>
            {
                var factory = new ChannelFactory<T>(PipeServerBuilder.CreateBinding(config), new EndpointAddress(address));
                KnownTypesBehavior.Apply(factory.Endpoint.Contract);
                return factory;
            }));
        }

        private class PipeClient<T> : IClient<T>
        {
            private readonly ChannelProxy<T> proxy;

            public PipeClient(ChannelProxy<T> proxy)
            {
                this.proxy = proxy;
                Service = (T)proxy.GetTransparentProxy();
            }

            public T Service { get; }

            public void Dispose()
            {
                proxy.Close();
            }
        }

        /// <summary>
        /// Stands before the WCF channel so that a call meets a net.pipe endpoint under Mono as it
        /// does on Windows. Mono's listener serves one pipe instance at a time and makes the next
        /// one only after the last connection is closed, and its client waits forever for a pipe
        /// that is not there. So a call first waits up to PipeWaitMilliseconds for the pipe, else
        /// fails with EndpointNotFoundException, and a connection the listener drops while it
        /// swaps instances (before the request is written) is made again. Every other call, cast
        /// and error goes to the channel unchanged.
        /// </summary>
        private class ChannelProxy<T> : RealProxy, IRemotingTypeInfo
        {
            private const int PipeWaitMilliseconds = 2000;
            private readonly Func<ChannelFactory<T>> createFactory;
            private ChannelFactory<T> factory;
            private T channel;

            public ChannelProxy(Func<ChannelFactory<T>> createFactory) : base(typeof(T))
            {
                this.createFactory = createFactory;
                factory = createFactory();
                channel = factory.CreateChannel();
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInstanceOfType(channel);
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                for (var attempt = 0; ; attempt++)
                {
                    try
                    {
                        if (call.MethodBase.DeclaringType == typeof(T) && !PipeExists())
                            throw new EndpointNotFoundException($"There was no endpoint listening at {factory.Endpoint.Address.Uri}.");
                        var result = call.MethodBase.Invoke(channel, call.Args);
                        return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                    }
                    catch (TargetInvocationException e) when (attempt < 5 && IsDroppedBeforeRequest(e.InnerException))
                    {
                        var timeout = ((IContextChannel)channel).OperationTimeout;
                        ((ICommunicationObject)channel).Abort();
                        factory.Abort();
                        factory = createFactory();
                        channel = factory.CreateChannel();
                        ((IContextChannel)channel).OperationTimeout = timeout;
                    }
                    catch (TargetInvocationException e)
                    {
                        return new ReturnMessage(e.InnerException, call);
                    }
                    catch (Exception e)
                    {
                        return new ReturnMessage(e, call);
                    }
                }
            }

            public void Close()
            {
                var communication = (ICommunicationObject)channel;
                try
                {
                    if (communication.State == CommunicationState.Faulted)
                        communication.Abort();
                    else
                        communication.Close();
                }
                catch
                {
                    communication.Abort();
                }
                factory.Abort();
            }

            /// <summary>
            /// Under Mono a pipe is a socket file in the temp folder, named from the address path.
            /// </summary>
            private bool PipeExists()
            {
                if (Environment.OSVersion.Platform != PlatformID.Unix)
                    return true;
                var pipeName = factory.Endpoint.Address.Uri.LocalPath.Substring(1).Replace('/', '\\');
                var fileName = "CoreFxPipe_" + pipeName;
                var deadline = DateTime.UtcNow.AddMilliseconds(PipeWaitMilliseconds);
                // Listed, not tested with File.Exists: MONO_IOMAP would read the backslash in the
                // name as a folder separator.
                while (!Directory.EnumerateFileSystemEntries(Path.GetTempPath(), "CoreFxPipe_*").Any(e => e.EndsWith("/" + fileName)))
                {
                    if (DateTime.UtcNow > deadline)
                        return false;
                    System.Threading.Thread.Sleep(20);
                }
                return true;
            }

            private static bool IsDroppedBeforeRequest(Exception e)
            {
                return e is IOException && e.StackTrace != null && e.StackTrace.Contains("ProcessPreamble");
            }
        }
    }
}
