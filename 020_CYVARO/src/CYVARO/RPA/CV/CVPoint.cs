/*
 * A two-dimensional point whose float X and Y are set at construction.
 */
namespace CYVARO.RPA.CV
{
    public class CVPoint
    {
        public CVPoint(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }
}
