/*
 * Plain data holder for one point: x, y and an integer position code.
 */
namespace CYVARO.RPA
{
  public class PositionData{
    public int positiontype{get;set;}
    public int x{get;set;}
    public int y{get;set;}
  }
}
