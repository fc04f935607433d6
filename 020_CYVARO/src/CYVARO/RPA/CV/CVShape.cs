/*
 * Groups CVPoint points into one shape, starting with an empty list.
 */
using System.Collections.Generic;

namespace CYVARO.RPA.CV
{
    public class CVShape
    {
        public CVShape()
        {
            Points = new List<CVPoint>();
        }

        public List<CVPoint> Points { get; set; }
    }
}
