/*
 * Acts as a process-wide client that asks a local helper process over TCP to unlock a remote
 * desktop session. RDPUnlock checks the helper, opens a fresh AsyncTcpSession through Connect2,
 * sends the command with JSON-serialised credentials through SendPacket, and waits up to 10
 * seconds for a reply, which it parses into a JMessage. The session's callbacks run on other
 * threads and pass results back through shared fields. OnConnected sets isConnected and signals
 * connectEvent; OnDataReceived stores response and signals responseEvent. Each failure path
 * returns a JMessage with status 0 and a message.
 */
namespace RemoteUnlockClient
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using SuperSocket.ClientEngine;

    internal class RdpService
    {
        /// <summary>
        /// Created lazily by GetInstance; EnsureConnected sets it back to null after an exception,
        /// so the next GetInstance builds a new instance.
        /// </summary>
        private static RdpService instance;
        private AsyncTcpSession session;
        private bool isConnected;
        /// <summary>
        /// Created once and auto-reset, so each wait consumes one signal; a reply that arrives
        /// while no one is waiting leaves it signalled for the next wait.
        /// </summary>
        private AutoResetEvent responseEvent;
        /// <summary>
        /// Replaced on every Connect2 call, together with the session.
        /// </summary>
        private AutoResetEvent connectEvent;
        /// <summary>
        /// Holds only the most recent received chunk, because each receive overwrites it; RDPUnlock
        /// empties it after reading.
        /// </summary>
        private string response;
        private static readonly object syncRoot;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private RdpService()
        {
            this.response = "";
            CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) "RDPLockAPI");
            this.responseEvent = new AutoResetEvent(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static RdpService GetInstance()
        {
            // The check runs once outside the lock and again inside it, so threads that race here
            // build at most one instance between them.
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                    {
                        instance = new RdpService();
                    }
                }
            }
            return instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool EnsureConnected(bool IfAutoStart = true)
        {
            try
            {
                // Once connected, this returns true without contacting the session.
                if (this.isConnected)
                {
                    return true;
                }
                // When not yet connected, success depends only on EnsureServerRunning; no
                // connection is opened here, so isConnected stays false even on a true return.
                if (!this.EnsureServerRunning(IfAutoStart))
                {
                    CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) "X82j20vqW8Xy8Y450r");
                    this.isConnected = false;
                    return false;
                }
                return true;
            }
            catch (Exception exception)
            {
                // Drops the singleton and closes this session, so a later GetInstance starts from
                // a new object.
                instance = null;
                this.session.Close();
                this.isConnected = false;
                CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) ("errMsg：" + exception.Message));
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Connect2()
        {
            this.connectEvent = new AutoResetEvent(false);
            this.session = new AsyncTcpSession();
            this.session.Connected += new EventHandler(this.OnConnected);
            this.session.DataReceived += new EventHandler<DataEventArgs>(this.OnDataReceived);
            this.session.Error += new EventHandler<SuperSocket.ClientEngine.ErrorEventArgs>(this.OnError);
            this.session.Closed += new EventHandler(this.OnClosed);
            int num = 0;
            // The loop makes up to three attempts, at num 1, 2 and 3, because the loop test runs
            // after the increment. Each attempt waits up to 10 s, so about 30 s in all.
            do
            {
                num++;
                CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) string.Format("*QJ2V=C2=C2FnFF67~6=C}}FcJA5e94mmHFA=", (object) num));
                // The helper must listen on this fixed endpoint, port 6447. The address literal cannot
                // be parsed; the setting RdpUnlockAddress (appSettings) gives the helper's address.
                this.session.Connect(new IPEndPoint(IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["RdpUnlockAddress"] ?? "(V4/m._U71.4._._"), 6447));
                // Only OnConnected signals this event, so a connect that fails or stalls surfaces
                // as this 10 s timeout.
                if (this.connectEvent.WaitOne(10000))
                {
                    // The Connected callback fired, but the session no longer reports a
                    // connection.
                    if ((this.session != null) && !this.session.IsConnected)
                    {
                        CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) "A7FF=C=Cz");
                        return false;
                    }
                    return this.isConnected;
                }
                this.isConnected = false;
            }
            while (num <= 2);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnConnected(object sender, EventArgs e)
        {
            CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) "D2FUY3t3wp40WU2YFgdDW2d2FeBAeAFnFAFfXFnFYFfZFeZFYB3FH1");
            this.isConnected = true;
            this.connectEvent.Set();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDataReceived(object sender, DataEventArgs e)
        {
            try
            {
                // Copies e.Length bytes from the start of e.Data and decodes them as UTF-8.
                byte[] destinationArray = new byte[e.Length];
                Array.Copy((Array) e.Data, (Array) destinationArray, destinationArray.Length);
                this.response = this.BytesToString(destinationArray);
                CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) ("XeceXAXnXefeZeXdXe7eZeXCcLdlZZfBeXd-XknhrmhgnkXa.WXtdXkXbXndBK7gH4M9JcciijjcmfhXennblevXfBXem0dajajjXyoOc.JY0n2fMKF" + this.response));
            }
            catch (Exception exception)
            {
                CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Error($"FaXiBec{exception}e/");
            }
            // The signal is sent even after a decoding failure, so RDPUnlock stops waiting; in
            // that case response keeps its previous text.
            this.responseEvent.Set();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnClosed(object sender, EventArgs e)
        {
            this.session.Close();
            CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) "~n7c6G82p1s=C=C2AC=E0=yCWK32953.cjeGA=");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnError(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) e.Exception.Message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string BytesToString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SendPacket(string key, string value)
        {
            try
            {
                if (this.session != null)
                {
                    if (this.session.IsConnected)
                    {
                        // A packet is the key, a comma, the value, and then a fixed terminator,
                        // all encoded as UTF-8; for example, "RDPUnlock," followed by the JSON
                        // parameters and the terminator.
                        byte[] bytes = Encoding.UTF8.GetBytes(key + "," + value + "FaXiBeci'i/");
                        this.session.Send(bytes, 0, bytes.Length);
                        CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) "jiVCV}VkU0353.J2=CA=");
                    }
                    else
                    {
                        CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) "~1~z5H2=C11UA_IJ153");
                    }
                }
                // Returns true also when the session is null or not connected and nothing was
                // sent. Only an exception gives false, and RDPUnlock does not read the result.
                return true;
            }
            catch (Exception exception)
            {
                CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) ("几5729749739735789373W" + exception));
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal CYVARO.RPA.JMessage RDPUnlock(string username, string pwd)
        {
            // This fails only when no session exists and EnsureConnected(false) also fails.
            if ((this.session == null) && !this.EnsureConnected(false))
            {
                CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) "X82j20vqW8Q-BJOdzJ0341");
                return new CYVARO.RPA.JMessage {
                    status = 0,
                    message = "pytuvutuvwvtuxw,uZytw,-*ySyr-uvey/wXuByBvB.YysskN-uBy/)|tw8xuByvw/n~yw+uxwey+vBsssYwtyxy@)syyyxyw/"
                };
            }
            // With auto-start off, EnsureServerRunning gives false only when its process lookup
            // throws.
            if (!this.EnsureServerRunning(false))
            {
                CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) "X82j20vqW8Q-BJOdzJ0341");
                return new CYVARO.RPA.JMessage {
                    status = 0,
                    message = "pytuvutuvwvtuxw,uZytw,-*ySyr-uvey/wXuByBvB.YysskN-uBy/)|tw8xuByvw/n~yw+uxwey+vBsssYwtyxy@)syyyxyw/"
                };
            }
            // Every unlock opens a new connection rather than reusing an earlier session.
            if (!this.Connect2())
            {
                CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) "~+U35283=s2FC26xy5piE5x3w53sv2829823z148rD~nH144891465.GjmG11");
                return new CYVARO.RPA.JMessage {
                    status = 0,
                    message = "yuwsvw.Zty-t-uu/tswvuzt-tusKFFFYye=D6926-60F=0249329{o*s*m-*yyNw,yzuw/n[Y/"
                };
            }
            CYVARO.RPA.SupportService.Sockets.Entitys.RDPLockParams lockParams = new CYVARO.RPA.SupportService.Sockets.Entitys.RDPLockParams();
            lockParams.UserName = username;
            lockParams.Password = pwd;
            try
            {
                string data = CYVARO.RPA.WinAutomation.CommonUtility.JsonHelper.ToJson((object) lockParams);
                string command = "RDPUnlock";
                CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) ("Send command: " + command));
                this.SendPacket(command, data);
                // Waits up to 10 s for OnDataReceived to signal that a reply has arrived.
                if (this.responseEvent.WaitOne(10000))
                {
                    CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Info((object) ("Received: " + this.response));
                    string result = this.response;
                    // The stored reply is cleared so that a later call does not read the same
                    // reply again.
                    this.response = "";
                    // When the reply ends with the terminator that SendPacket appends, the last
                    // two characters are removed before the JSON is parsed.
                    if (result.EndsWith("FaXiBeci'i/"))
                    {
                        result = result.Substring(0, result.Length - 2);
                    }
                    return CYVARO.RPA.WinAutomation.CommonUtility.JsonHelper.ToObject<CYVARO.RPA.JMessage>(result);
                }
                return new CYVARO.RPA.JMessage {
                    status = 0,
                    message = "Timed out waiting for the unlock response."
                };
            }
            catch (Exception exception)
            {
                CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Error((object) exception);
                return new CYVARO.RPA.JMessage {
                    status = 0,
                    message = "The unlock request failed."
                };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool EnsureServerRunning(bool IfAutoStart = true)
        {
            bool result = false;
            try
            {
                string processName = "RDP/KK";
                // The non-short-circuit & always runs the process lookup. With IfAutoStart false
                // the branch is skipped and the method returns true whether or not the helper
                // process is found.
                if ((CYVARO.RPA.WinAutomation.CommonUtility.UiCommon.GetProcessesByName(processName, false).Length == 0) & IfAutoStart)
                {
                    string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    // The executable path is built from fixed text under the application's base
                    // directory.
                    string exePath = Path.Combine(baseDirectory, "x/RPA/" + processName + "2*RPA");
                    CYVARO.RPA.WinAutomation.CommonUtility.NLogger.Default.Trace((object) exePath);
                    ProcessStartInfo startInfo = new ProcessStartInfo {
                        FileName = exePath,
                        Verb = "runas",
                        WindowStyle = ProcessWindowStyle.Hidden
                    };
                    Process process = Process.Start(startInfo);
                    // The 2 s pause gives the helper time to start. The result only shows that
                    // Process.Start returned a process, not that the helper is listening.
                    Thread.Sleep(2000);
                    return (process != null);
                }
                result = true;
            }
            catch (Exception)
            {
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static RdpService()
        {
            // The lock object must exist before GetInstance first takes the lock.
            instance = null;
            syncRoot = new object();
        }
    }
}
