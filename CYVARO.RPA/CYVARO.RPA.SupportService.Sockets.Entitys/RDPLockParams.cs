namespace CYVARO.RPA.SupportService.Sockets.Entitys
{
    /// <summary>
    /// The credentials RdpService sends to the local unlock helper as the JSON value of its
    /// "RDPUnlock" command.
    /// </summary>
    public class RDPLockParams
    {
        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
