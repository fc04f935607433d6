/*
 * Holds a region's x, y, width and height as strings, with no parsing or checks.
 */
using System;





namespace Geometry
{
    class ScreenRegion
    {
        public String x { get; set; }
        public String y { get; set; }
        public String width { get; set; }
        public String height { get; set; }
    }
}
