/*
 * Carries two settable strings, image and app, with no behaviour.
 */
namespace CYVARO.RPA.CV
{
    public class Payload
    {
        public string image { get; set; }
        public string app { get; set; }
    }
}
