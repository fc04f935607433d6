/*
 * Holds an image string and two CVItem values as settable properties.
 */
namespace CYVARO.RPA.CV
{
    public class OperationMatchingParams
    {
        public string image { get; set; }
        public CVItem element_obj { get; set; }
        public CVItem anchor_obj { get; set; }
    }
}
