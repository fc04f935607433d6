/*
 * Plain data holder for a drag: start and end coordinates, two integer codes and a string array of
 * keys.
 */
namespace CYVARO.RPA
{
  public class DragData{
    public int positiontype{get;set;}
    public int mousetype{get;set;}
    public string[] keys{get;set;}
    public int startx{get;set;}
    public int starty{get;set;}
    public int endx{get;set;}
    public int endy{get;set;}
  }
}
