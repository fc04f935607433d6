/*
 * A text box whose template button opens either a file dialog or a folder browser, depending on
 * OpenFileType, and writes the chosen path into Text. Filter, Multiselect and InitialDirectory
 * feed the file dialog, while the folder browser uses only InitialDirectory. After a pick,
 * UpdateValue sets the text, focuses the box with its caret at the end and raises the bubbling
 * PathSelected event. Cancelling either dialog leaves the text unchanged.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace DORDERIX.Toolkit.WPF.CustomControls
{
    public class SelectFile : TextBox
    {
        static SelectFile()
        {

            // The default filter matches all files, selection is single-file, and the starting
            // folder is empty, which means the current directory is used.
            FilterProperty = DependencyProperty.Register("Filter", typeof(string), typeof(SelectFile), new PropertyMetadata("(*.*)|*.*"));
            MultiselectProperty = DependencyProperty.Register("Multiselect", typeof(bool), typeof(SelectFile), new PropertyMetadata(false));
            OpenFileTypeProperty = DependencyProperty.Register("OpenFileType", typeof(OpenFileType), typeof(SelectFile), new PropertyMetadata(OpenFileType.File));
            InitialDirectoryProperty = DependencyProperty.Register("InitialDirectory", typeof(string), typeof(SelectFile), new PropertyMetadata(string.Empty));

            // PathSelected bubbles, so an ancestor element can handle it for any SelectFile inside
            // it.
            PathSelectedEvent = EventManager.RegisterRoutedEvent("PathSelected", RoutingStrategy.Bubble, typeof(RoutedEventArgs), typeof(SelectFile));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectFile), new FrameworkPropertyMetadata(typeof(SelectFile)));
        }
        /// <summary>
        /// OpenFileDialog类型值
        /// </summary>
        public string Filter
        {
            get { return (string)GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }
        /// <summary>
        /// Only read in File mode. When true, Text receives every chosen path joined by "|".
        /// </summary>
        public bool Multiselect
        {
            get { return (bool)GetValue(MultiselectProperty); }
            set { SetValue(MultiselectProperty, value); }
        }
        public OpenFileType OpenFileType
        {
            get { return (OpenFileType)GetValue(OpenFileTypeProperty); }
            set { SetValue(OpenFileTypeProperty, value); }
        }


        public event RoutedEventHandler PathSelected
        {
            add { AddHandler(PathSelectedEvent, value); }
            remove { RemoveHandler(PathSelectedEvent, value); }
        }
        /// <summary>
        /// Starting folder for either dialog. A null or empty value falls back to the process's
        /// current directory.
        /// </summary>
        public string InitialDirectory
        {
            get { return (string)GetValue(InitialDirectoryProperty); }
            set { SetValue(InitialDirectoryProperty, value); }
        }


        public static readonly DependencyProperty FilterProperty;

        public static readonly DependencyProperty MultiselectProperty;

        public static readonly DependencyProperty OpenFileTypeProperty;

        public static readonly DependencyProperty InitialDirectoryProperty;
        #region
        // Using a RoutedEvent 
        public static readonly RoutedEvent PathSelectedEvent;
        #endregion

        /// <summary>
        /// PART_Button is required, and its click opens the dialog.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var button = this.Template.FindName("PART_Button", this) as Button;

            if (button == null)
            {
                throw new Exception("PART_Button template is missing!");
            }

            button.Click += new RoutedEventHandler(Btn_Click);
        }

        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg;
            switch (OpenFileType)
            {
                case OpenFileType.File:
                    dlg = new OpenFileDialog();
                    dlg.Filter = this.Filter;
                    dlg.Multiselect = Multiselect;
                    try
                    {
                        // If the dialog's own starting folder is null or does not exist,
                        // InitialDirectory is used, or the current directory when that is empty.
                        if (dlg.InitialDirectory == null || !Directory.Exists(dlg.InitialDirectory))
                        {
                            dlg.InitialDirectory = string.IsNullOrEmpty(this.InitialDirectory) ? Environment.CurrentDirectory : this.InitialDirectory;
                        }
                        if (dlg.ShowDialog() == true)
                        {

                            StringBuilder path = new StringBuilder();

                            // Paths are joined with "|" and no trailing separator. Picking "a" and
                            // "b" gives "a|b".
                            if (this.Multiselect)
                            {
                                int length = dlg.FileNames.Length - 1;
                                for (int i = 0; i <= length; i++)
                                {
                                    path.Append(dlg.FileNames[i]);
                                    if (i < length)
                                    {
                                        path.Append("|");
                                    }
                                }
                            }
                            else
                            {
                                path.Append(dlg.FileName);
                            }
                            UpdateValue(path.ToString());
                        }
                    }
                    catch (Exception) { }

                    break;
                case OpenFileType.Folder:
                    using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        try
                        {
                            // If the root folder's name does not resolve to an existing directory,
                            // InitialDirectory or the current directory is preselected.
                            if (!Directory.Exists(folderBrowserDialog1.RootFolder.ToString()))
                            {
                                folderBrowserDialog1.SelectedPath = string.IsNullOrEmpty(this.InitialDirectory) ? Environment.CurrentDirectory : this.InitialDirectory;
                            }
                            if (folderBrowserDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                UpdateValue(folderBrowserDialog1.SelectedPath);
                            }
                        }
                        catch (Exception) { }
                    }


                    break;
            }
        }

        /// <summary>
        /// Public entry that behaves like a dialog pick: it sets Text, focuses the box, moves the
        /// caret to the end and raises PathSelected with this control as source. path must not be
        /// null, because its length positions the caret.
        /// </summary>
        public void UpdateValue(string path)
        {
            this.Text = path;
            this.Focus();
            this.SelectionStart = path.Length;
            RoutedEventArgs arg = new RoutedEventArgs(PathSelectedEvent, this);
            this.RaiseEvent(arg);
        }
    }
}
