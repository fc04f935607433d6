/*
 * Shows a folder path in a text box that the user can type into or fill from a folder-browser
 * dialog; TxtValue reads and writes that text box directly.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

namespace RobotLiteControls
{
    /// <summary>
    /// Interaction logic for BroswerControl.xaml
    /// </summary>
    public partial class BroswerControl : System.Windows.Controls.UserControl
    {
        string saveLocation;
        /// <summary>
        /// The location passed in is used twice: as the initial text when it is non-empty, and for
        /// the whole life of the control as the folder the dialog opens at, even after the text has
        /// changed.
        /// </summary>
        public BroswerControl(string localtion)
        {
            InitializeComponent();
            this.saveLocation = localtion;


            if (!String.IsNullOrEmpty(localtion))
            {
                this.TxtValue = localtion;
            }
            
        }

        public string TxtValue
        {
            get { return (string)this.txtSelect.Text; }
            set { this.txtSelect.Text = value; }
        }

        //选择路径
        private void btnBroswer_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog directoriesDlg = new FolderBrowserDialog();
            if (!string.IsNullOrEmpty(this.saveLocation ))
            {
                directoriesDlg.SelectedPath = this.saveLocation;
            }

            if (directoriesDlg.ShowDialog() == DialogResult.OK)
            {
                TxtValue= directoriesDlg.SelectedPath;
            }

        }
   
    }
}
