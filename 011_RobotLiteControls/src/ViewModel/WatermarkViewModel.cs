/*
 * Bindable pair of strings holding a control's entered text and its placeholder, raising change
 * notifications through MvvmLight.
 */
using GalaSoft.MvvmLight;

namespace RobotLiteControls.ViewModel
{
    public class WatermarkViewModel : ViewModelBase
    {
        private string _Text;
        public string Text
        {
            // Null is replaced lazily with an empty string, so bindings never receive null even
            // after null is assigned.
            get
            {
                if (_Text == null)
                {
                    _Text = string.Empty;
                }
                return _Text;
            }
            set
            {
                // Set stores the value and raises PropertyChanged for Text only when the value
                // differs.
                Set(() => this.Text, ref _Text, value);
            }
        }

        private string _WatermarkText;
        public string WatermarkText
        {
            get
            {
                if (_WatermarkText == null)
                {
                    _WatermarkText = string.Empty;
                }
                return _WatermarkText;
            }
            set
            {
                Set(() => this.WatermarkText, ref _WatermarkText, value);
            }
        }

        public WatermarkViewModel()
        {
            WatermarkText = "请输入";
        }

    }
}
