/*
 * Combo box user control that owns a WatermarkViewModel, replaces its placeholder with its own
 * text, and exposes that placeholder as Watermarker.
 */
using GalaSoft.MvvmLight;
using System.Windows;
using System.Windows.Controls;

namespace RobotLiteControls
{
    /// <summary>
    /// WatermarkCombox.xaml 的交互逻辑
    /// </summary>
    public partial class WatermarkCombox : UserControl
    {
        public ViewModel.WatermarkViewModel wtData { get; set; } 


        public WatermarkCombox()
        {
            InitializeComponent();
           

            wtData = new ViewModel.WatermarkViewModel();
            wtData.WatermarkText = "请选择";


            // XAML bindings resolve against this instance; assigning a new wtData later does not
            // change DataContext.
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
                wtData.WatermarkText = value;
            }
        }


    }
}
