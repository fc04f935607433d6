/*
 * Text box user control backed by its own WatermarkViewModel, keeping that model's default
 * placeholder unless Watermarker is set.
 */
using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Controls;

namespace RobotLiteControls
{
    /// <summary>
    /// WatermarkTextBox.xaml 的交互逻辑
    /// </summary>
    public partial class WatermarkTextBox : UserControl
    {
        public ViewModel.WatermarkViewModel wtData { get; set; }

        public WatermarkTextBox()
        {
            InitializeComponent();

            wtData = new ViewModel.WatermarkViewModel();
            this.DataContext = wtData;
        }

        public string Watermarker
        {
            get
            {
                return wtData.WatermarkText;
            }
            set
            {
                // Writes go through the view model's setter, so the bound placeholder updates via
                // PropertyChanged.
                wtData.WatermarkText = value;
            }
        }
         
    }
}
