using System;
using System.IO.Pipes;
using System.Threading;

namespace CYVARO.RPA.NamedPipeWrapper
{
    public class NamedPipeClient<T> : NamedPipeClient<T, T> where T : class
    {
        public NamedPipeClient(string pipeName, string serverName) : base(pipeName, serverName)
        {
        }
    }

    /// <summary>
    /// Connects in the background to the pipe pipeName on serverName ("." is this machine),
    /// waiting for it as long as it takes, and raises Connected once it is up. With AutoReconnect
    /// a lost connection is made again unless Stop was called.
    /// </summary>
    public class NamedPipeClient<TRead, TWrite> where TRead : class where TWrite : class
    {
        private readonly string pipeName;
        private readonly string serverName;
        private volatile NamedPipeConnection<TRead, TWrite> connection;
        private volatile bool closedExplicitly;
        private int connectionId;

        public NamedPipeClient(string pipeName, string serverName)
        {
            this.pipeName = pipeName;
            this.serverName = serverName;
        }

        public bool AutoReconnect { get; set; }

        public bool isConnected => connection != null && connection.IsConnected;

        public event ConnectionEventHandler<TRead, TWrite> Connected;

        public event ConnectionMessageEventHandler<TRead, TWrite> ServerMessage;

        public event ConnectionEventHandler<TRead, TWrite> Disconnected;

        public event PipeExceptionEventHandler Error;

        public void Start()
        {
            closedExplicitly = false;
            // Each call starts another connect thread. Call Stop first, as NewStart does, or two
            // loops may connect and the later one replaces connection.
            new Thread(Connect) { IsBackground = true, Name = $"Pipe client {pipeName}" }.Start();
        }

        /// <summary>
        /// Drops any connection this client holds and starts anew.
        /// </summary>
        public void NewStart()
        {
            Stop();
            Start();
        }

        public void Stop()
        {
            closedExplicitly = true;
            connection?.Close();
            connection = null;
        }

        public void PushMessage(TWrite message)
        {
            connection?.PushMessage(message);
        }

        private void Connect()
        {
            try
            {
                while (!closedExplicitly)
                {
                    var stream = new NamedPipeClientStream(serverName, pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                    try
                    {
                        // The 200 ms wait keeps the loop checking for Stop. An absent server only
                        // times out, so the loop retries until one appears or Stop is called.
                        stream.Connect(200);
                    }
                    catch (TimeoutException)
                    {
                        stream.Dispose();
                        continue;
                    }
                    // Stop may land during Connect; the new stream is dropped so that no
                    // connection outlives it.
                    if (closedExplicitly)
                    {
                        stream.Dispose();
                        return;
                    }
                    var current = new NamedPipeConnection<TRead, TWrite>(Interlocked.Increment(ref connectionId), pipeName, stream);
                    current.ReceiveMessage += (c, m) => ServerMessage?.Invoke(c, m);
                    current.Error += e => Error?.Invoke(e);
                    current.Disconnected += OnDisconnected;
                    // Set before Open, so a disconnect during Open still matches connection in
                    // OnDisconnected and can reconnect.
                    connection = current;
                    current.Open();
                    Connected?.Invoke(current);
                    return;
                }
            }
            catch (Exception e)
            {
                // Any other failure ends the thread with no retry, whether AutoReconnect is set or
                // not.
                Error?.Invoke(e);
            }
        }

        private void OnDisconnected(NamedPipeConnection<TRead, TWrite> current)
        {
            Disconnected?.Invoke(current);
            // Only the live connection reconnects; one already replaced, or closed by Stop, is
            // left alone.
            if (AutoReconnect && !closedExplicitly && connection == current)
            {
                connection = null;
                Start();
            }
        }
    }
}
