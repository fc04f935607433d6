/*
 * Holds a list of CVItem text results, created empty at construction.
 */
using System.Collections.Generic;

namespace CYVARO.RPA.CV
{
    public class CVObjs
    {
        public CVObjs()
        {
            TextResults = new List<CVItem>();
        }

        public List<CVItem> TextResults { get; set; }
    }
}
