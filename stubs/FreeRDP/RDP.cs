// Stand-in for FreeRDP's RDP client class (FreeRDP.Core.RDP): SDK.RDPLock opens a remote desktop
// session to this machine with it, which locks the console. The stand-in keeps the session it was
// asked for (host, port, domain, user) as its state; it opens no connection. A request it cannot
// make a session of throws FreeRdpException, as the wrapper does.
using FreeRDP.Exceptions;

namespace FreeRDP.Core
{
    public class RDP
    {
        public bool Connected { get; private set; }

        public string Hostname { get; private set; }

        public int Port { get; private set; }

        public string Domain { get; private set; }

        public string Username { get; private set; }

        public void Connect(string hostname, string domain, string username, string password, int port, object settings)
        {
            if (string.IsNullOrEmpty(hostname) || port <= 0 || port > 65535)
            {
                throw new FreeRdpException("No RDP server at " + hostname + ":" + port);
            }
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                throw new FreeRdpException("Authentication failure for '" + username + "'");
            }
            Hostname = hostname;
            Port = port;
            Domain = domain;
            Username = username;
            Connected = true;
        }

        public void Disconnect()
        {
            Connected = false;
        }
    }
}
