/*
 * Holds a list of CVShape items, created empty at construction.
 */
using System.Collections.Generic;

namespace CYVARO.RPA.CV
{
    public class CVTextLine
    {
        public CVTextLine()
        {
            Shape = new List<CVShape>();
        }

        public List<CVShape> Shape { get; set; }
    }
}
