namespace CYVARO.RPA.Plugin.Sogou
{
    /// <summary>
    /// The message SogouConnection sends through the relay: the command and its arguments, which
    /// serialize as {"command": ..., "args": ...} (the decompiled form of the anonymous type
    /// new { command, args }; the relay's BrowserHub.SendToBrowser takes the same pair).
    /// </summary>
    internal sealed class b<TCommand, TArgs>
    {
        public b(TCommand command, TArgs args)
        {
            this.command = command;
            this.args = args;
        }

        public TCommand command { get; }

        public TArgs args { get; }
    }
}
