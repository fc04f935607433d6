using FlaUI.Core.Input;

namespace App.Input
{
    /// <summary>
    /// Simulated typing for UIANode's SetText: the text goes to the focused control as key strokes
    /// through FlaUI's keyboard (user32 SendInput).
    /// </summary>
    public static class KeyboardSender
    {
        public static void SendKeys(string text)
        {
            Keyboard.Type(text);
        }
    }
}
