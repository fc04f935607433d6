// Stand-in for FlaUI.UIA2's UIA2Automation (the package is not served): UIANode creates it when the
// configured UI Automation mode is UIA2. It hands every call on to FlaUI.UIA3's automation, which
// reaches the same Windows UI Automation through its COM interface.
namespace FlaUI.UIA2
{
    public class UIA2Automation : FlaUI.UIA3.UIA3Automation
    {
    }
}
