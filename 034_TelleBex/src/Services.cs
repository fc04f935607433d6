using ZalnozaErp;

namespace TelleBex
{
  public class Services
{
    /// <summary>
    /// One shared Htmlayout serves every static call.
    /// </summary>
    static Services()
    {
      Htmlayout = new Htmlayout();
    }
    private static Htmlayout Htmlayout { get; set; }

    public static string GetSource(string selector, int root)
    {
      // Only Data is returned; the rest of the HLResult is dropped.
      return Htmlayout.HTMLayoutGetSource(selector, root).Data;
    }
  }
}
