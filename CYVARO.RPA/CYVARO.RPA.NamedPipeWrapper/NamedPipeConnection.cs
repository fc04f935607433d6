using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace CYVARO.RPA.NamedPipeWrapper
{
    public delegate void ConnectionEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection)
        where TRead : class where TWrite : class;

    public delegate void ConnectionMessageEventHandler<TRead, TWrite>(NamedPipeConnection<TRead, TWrite> connection, TRead message)
        where TRead : class where TWrite : class;

    public delegate void PipeExceptionEventHandler(Exception exception);

    /// <summary>
    /// The local pipe server name.
    /// </summary>
    public static class NamedPipeDef
    {
        public const string PipeServer = ".";
    }

    /// <summary>
    /// One end of a connected pipe. Each message is its JSON text in UTF-8 after a 4-byte
    /// big-endian length. Reading runs on one background thread, writing on another from a queue,
    /// so PushMessage never blocks; Disconnected is raised once when either side closes.
    /// </summary>
    public class NamedPipeConnection<TRead, TWrite> where TRead : class where TWrite : class
    {
        private readonly PipeStream stream;
        private readonly BlockingCollection<TWrite> writeQueue = new BlockingCollection<TWrite>();
        private int closed;

        internal NamedPipeConnection(int id, string name, PipeStream stream)
        {
            Id = id;
            Name = name;
            this.stream = stream;
        }

        public int Id { get; }

        public string Name { get; }

        public bool IsConnected => closed == 0 && stream.IsConnected;

        public event ConnectionEventHandler<TRead, TWrite> Disconnected;

        public event ConnectionMessageEventHandler<TRead, TWrite> ReceiveMessage;

        public event PipeExceptionEventHandler Error;

        internal void Open()
        {
            new Thread(ReadLoop) { IsBackground = true, Name = $"Pipe read {Name}" }.Start();
            new Thread(WriteLoop) { IsBackground = true, Name = $"Pipe write {Name}" }.Start();
        }

        public void PushMessage(TWrite message)
        {
            // Messages pushed after Close are dropped without error.
            if (closed == 0)
                writeQueue.Add(message);
        }

        public void Close()
        {
            // Exchange lets only the first caller through, whether that is the read loop, the
            // write loop or the owner, so Disconnected fires once.
            if (Interlocked.Exchange(ref closed, 1) == 1)
                return;
            // Ends the write loop's enumeration. Messages still queued then fail on the disposed
            // stream, and with closed set that failure is not reported.
            writeQueue.CompleteAdding();
            try { stream.Dispose(); } catch { }
            Disconnected?.Invoke(this);
        }

        private void ReadLoop()
        {
            try
            {
                var header = new byte[4];
                while (closed == 0)
                {
                    if (!ReadExactly(header))
                        break;
                    // The big-endian header alone sizes the buffer: bytes 00 00 01 02 give 258.
                    var body = new byte[(header[0] << 24) | (header[1] << 16) | (header[2] << 8) | header[3]];
                    if (!ReadExactly(body))
                        break;
                    // Handlers run on the read thread. A slow one delays the next message, and one
                    // that throws closes the connection.
                    ReceiveMessage?.Invoke(this, JsonConvert.DeserializeObject<TRead>(Encoding.UTF8.GetString(body)));
                }
            }
            catch (Exception e)
            {
                // After Close, failures from the disposed stream are expected and stay silent.
                if (closed == 0)
                    Error?.Invoke(e);
            }
            // End of stream lands here too, so the peer closing also closes this end.
            Close();
        }

        private void WriteLoop()
        {
            try
            {
                foreach (var message in writeQueue.GetConsumingEnumerable())
                {
                    var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message));
                    // A 10-byte body makes a 14-byte frame that starts 00 00 00 0A.
                    var frame = new byte[body.Length + 4];
                    frame[0] = (byte)(body.Length >> 24);
                    frame[1] = (byte)(body.Length >> 16);
                    frame[2] = (byte)(body.Length >> 8);
                    frame[3] = (byte)body.Length;
                    Buffer.BlockCopy(body, 0, frame, 4, body.Length);
                    stream.Write(frame, 0, frame.Length);
                    stream.Flush();
                }
            }
            catch (Exception e)
            {
                if (closed == 0)
                {
                    Error?.Invoke(e);
                    Close();
                }
            }
        }

        private bool ReadExactly(byte[] buffer)
        {
            var offset = 0;
            while (offset < buffer.Length)
            {
                // Read may return fewer bytes than asked, hence the loop. A return of 0 means the
                // peer closed, even mid-frame, and the partial message is dropped.
                var read = stream.Read(buffer, offset, buffer.Length - offset);
                if (read == 0)
                    return false;
                offset += read;
            }
            return true;
        }
    }
}
