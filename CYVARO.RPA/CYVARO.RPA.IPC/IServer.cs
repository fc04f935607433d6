using System;

namespace CYVARO.RPA.IPC
{
    /// <summary>
    /// A served endpoint (see Builder.ServerGenerator).
    /// </summary>
    public interface IServer
    {
        void Open();

        void Close();
    }

    /// <summary>
    /// A client channel to one address; Service is the channel itself, so it can be cast to
    /// System.ServiceModel.IContextChannel. Dispose closes it.
    /// </summary>
    public interface IClient<T> : IDisposable
    {
        T Service { get; }
    }
}
