namespace ZalnozaErp
{
  /// <summary>
  /// The answer of each IHtmlayout operation: Code is the engine's HLDOM_RESULT (0: done), Message names a
  /// failure, Data is the answer as text (an element as its handle number).
  /// </summary>
  public class HLResult
  {
    public int Code { get; set; }
    public string Message { get; set; }
    public string Data { get; set; }
  }
}
