using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;

namespace CYVARO.RPA.NamedPipeWrapper
{
    public class NamedPipeServer<T> : NamedPipeServer<T, T> where T : class
    {
        public NamedPipeServer(string pipeName) : base(pipeName)
        {
        }
    }

    /// <summary>
    /// The other side of NamedPipeClient (served by the stand-ins of outside programs): accepts
    /// any number of clients on pipeName, raises ClientMessage for each message read and sends
    /// PushMessage to every connected client.
    /// </summary>
    public class NamedPipeServer<TRead, TWrite> where TRead : class where TWrite : class
    {
        private readonly string pipeName;
        private readonly List<NamedPipeConnection<TRead, TWrite>> connections = new List<NamedPipeConnection<TRead, TWrite>>();
        private volatile bool running;
        private int connectionId;

        public NamedPipeServer(string pipeName)
        {
            this.pipeName = pipeName;
        }

        public event ConnectionEventHandler<TRead, TWrite> ClientConnected;

        public event ConnectionMessageEventHandler<TRead, TWrite> ClientMessage;

        public event ConnectionEventHandler<TRead, TWrite> ClientDisconnected;

        public event PipeExceptionEventHandler Error;

        public void Start()
        {
            running = true;
            // Start returns only once the first pipe instance exists or has failed, so a client
            // started right after finds the pipe.
            var started = new ManualResetEvent(false);
            new Thread(() => Listen(started)) { IsBackground = true, Name = $"Pipe server {pipeName}" }.Start();
            started.WaitOne();
        }

        public void Stop()
        {
            running = false;
            // Close raises Disconnected, whose handler takes this lock again on the same thread.
            // The lock is re-entrant, and ToArray keeps the loop off the list being emptied.
            lock (connections)
            {
                foreach (var connection in connections.ToArray())
                    connection.Close();
            }
            // Wakes the listener waiting for a client.
            try
            {
                // WaitForConnection cannot be cancelled, so a throwaway client connects to release
                // it; the listener then sees running false and quits.
                using (var wake = new NamedPipeClientStream(NamedPipeDef.PipeServer, pipeName))
                    wake.Connect(200);
            }
            catch
            {
            }
        }

        public void PushMessage(TWrite message)
        {
            lock (connections)
            {
                // Each connection only queues the message, so holding the lock does not wait on a
                // slow client.
                foreach (var connection in connections)
                    connection.PushMessage(message);
            }
        }

        private void Listen(ManualResetEvent started)
        {
            while (running)
            {
                NamedPipeServerStream stream;
                try
                {
                    // A new instance per client, up to the system limit, lets clients stay
                    // connected while the next one waits.
                    stream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                }
                catch (Exception e)
                {
                    // Failing to create an instance ends the listener for good. started is still
                    // set, so Start does not hang.
                    Error?.Invoke(e);
                    started.Set();
                    return;
                }
                started.Set();
                try
                {
                    stream.WaitForConnection();
                }
                catch (Exception e)
                {
                    stream.Dispose();
                    if (running)
                        Error?.Invoke(e);
                    // A failed wait is retried on a fresh instance; after Stop, the loop condition
                    // ends it.
                    continue;
                }
                if (!running)
                {
                    stream.Dispose();
                    return;
                }
                var connection = new NamedPipeConnection<TRead, TWrite>(Interlocked.Increment(ref connectionId), pipeName, stream);
                connection.ReceiveMessage += (c, m) => ClientMessage?.Invoke(c, m);
                connection.Error += e => Error?.Invoke(e);
                connection.Disconnected += c =>
                {
                    lock (connections)
                        connections.Remove(c);
                    ClientDisconnected?.Invoke(c);
                };
                // Added before Open, so a client that leaves at once is already in the list to be
                // removed.
                lock (connections)
                    connections.Add(connection);
                connection.Open();
                ClientConnected?.Invoke(connection);
            }
        }
    }
}
