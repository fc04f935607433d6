/*
 * Carries only an image string, exposed as one settable property.
 */
namespace CYVARO.RPA.CV
{
    public class PayloadV2
    {
        public string image { get; set; }
    }
}
