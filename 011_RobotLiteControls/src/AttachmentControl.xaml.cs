/*
 * Lets the user pick one file through a Windows Forms open-file dialog and shows only its file
 * name, while the full path stays in Attachment; the delete button clears both. The Attachment
 * setter is the one place that keeps the label in step with the stored path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Windows.Forms;

namespace RobotLiteControls
{
    /// <summary>
    /// Interaction logic for AttachmentControl.xaml
    /// </summary>
    public partial class AttachmentControl : System.Windows.Controls.UserControl
    {
        string attachment;
        public string Attachment
        {
            get { return this.attachment; }
            // Every assignment refreshes the label, including the null set by the delete button;
            // Path.GetFileName returns null for null, so the label empties.
            set
            {
                attachment = value;
                lblAttachName.Content = System.IO.Path.GetFileName(value);
            }

        }
        public AttachmentControl()
        {
            InitializeComponent();

            if (!String.IsNullOrEmpty(this.Attachment)) {
                lblAttachName.Content= System.IO.Path.GetFileName(this.Attachment);
            }

        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            lblAttachName.Content = null;
            this.Attachment = null;
        }

        private void btnSelect_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = false;
            // The dialog starts in the current file's folder only when that file still exists, so
            // a stale path falls back to the dialog's default folder.
            if (this.Attachment!=null && File.Exists(this.Attachment))
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(this.Attachment);
            }
         
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                this.Attachment = openFileDialog.FileName;
            }
        }
    }
}
