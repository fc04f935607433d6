/*
 * Keeps one capture mode value behind a getter and setter; the private constructor stops other
 * classes from creating it with new.
 */
#region

using CYVARO.RPA.Plugin.Core;
using CYVARO.RPA.Plugin.Core.PluginBase;

#endregion

namespace JavaCaptureSettings
{
    class JavaCaptureConfig : ConfigurationBase<JavaCaptureConfig>
    {
        private JavaCaptureModeType _captureMode;

        private JavaCaptureConfig()
        {
        }

        public JavaCaptureModeType GetCaptureMode() => _captureMode;

        public void SetCaptureMode(JavaCaptureModeType mode) => _captureMode = mode;
    }
}
