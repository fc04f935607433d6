/*
 * Pairs an image string with points, a list of integer lists.
 */
using System.Collections.Generic;

namespace CYVARO.RPA.CV
{
    public class PayloadGetText
    {
        public string image { get; set; }
        public List<List<int>> points { get; set; }
    }
}
