/*
 * Builds a modal settings form from a JSON list of field descriptions, pre-fills it from a
 * previously saved syneNoConf.json in the save location, and on OK writes the collected name/value
 * pairs back to that file and to outJson. The constructor must run ParseJson, ParseConfig and
 * GenerateControl in that order: the first fills InputList, the second fills configList, and the
 * third reads both. InputList, sorted by number, is the shared index between the generated rows in
 * ParameterPanl and btnOK_Click, which reads row i's control back out of the grid at position i.
 * Two extra settings, storePath and outputFileName, live in fixed text boxes rather than in
 * generated rows.
 */
using Fluent;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using CYVARO.RPA.WinAutomation.CommonUtility;
using System.Linq;

namespace RobotLiteControls
{
    /// <summary>
    /// Interaction logic for ConfigSetWnd.xaml
    /// </summary>
    public partial class ConfigSetWnd : RibbonWindow
    {
        /// <summary>
        /// btnOK_Click overwrites each entry's value with the user's answer, so after OK the list
        /// holds results rather than the original option lists.
        /// </summary>
        List<InputModel> InputList;//用于显示的控件集合以及其他信息
        /// <summary>
        /// Set just before DialogResult becomes true and holds the same JSON array that is written
        /// to the file, so it is meaningful once ShowDialog has returned true.
        /// </summary>
        public string outJson;
        /// <summary>
        /// Joined to saveLocation with a backslash, both when ParseConfig reads and when
        /// btnOK_Click writes.
        /// </summary>
        const string configName = "syneNoConf.json";
        /// <summary>
        /// Stays null when no file exists or it cannot be read or parsed, which is why every lookup
        /// uses ?. and falls back to the field's default.
        /// </summary>
        List<OutputModel> configList;//配置文件中的参数
        string saveLocation = string.Empty;

        /// <summary>
        /// 初始化结果窗体
        /// </summary>
        /// <param name="json">所有控件初始数据集</param>
        /// <param name="saveLocation">配置文件保存位置</param>
        /// <param name="title"></param>
        public ConfigSetWnd(string json, string saveLocation, string title = "")
        {
            // Must be set before ParseConfig runs, because ParseConfig builds the config path from
            // it.
            this.saveLocation = saveLocation;
            InitializeComponent();

            //反序列化数据并赋值给窗体
            ParseJson(json);
            // Runs after ParseJson and before GenerateControl, so saved values can override the
            // defaults that come from the JSON.
            ParseConfig();
            GenerateControl();
            if (!string.IsNullOrEmpty(title))
            {
                this.gbContainer.Header = title;
            }
            // Sizing waits for Loaded because gbContainer's ActualHeight is only known after
            // layout.
            this.Loaded += ConfigSetWnd_Loaded;
            this.Topmost = true;
        }

        private void ParseConfig()
        {
            try
            {
                string filePath = saveLocation + "\\" + configName;
                // A missing file is not an error: configList simply stays null.
                if (System.IO.File.Exists(filePath))
                {
                    using (System.IO.FileStream files = System.IO.File.OpenRead(filePath))
                    {

                        byte[] make = new byte[files.Length];
                        files.Read(make, 0, make.Length);
                        files.Flush();
                        string returnstr = System.Text.Encoding.UTF8.GetString(make);
                        // The file is expected to hold a JSON array of name/value pairs, the same
                        // shape btnOK_Click writes.
                        this.configList = JsonConvert.DeserializeObject<List<OutputModel>>(returnstr);
                    }
                }

            }
            catch (Exception ex)
            {
                // Read or parse failures are only logged; the window still opens with the JSON
                // defaults.
                NLogger.Default.Error("Get the config file error", ex);


            }
        }

        private void ConfigSetWnd_Loaded(object sender, RoutedEventArgs e)
        {
            // The window height follows the content: the group box's laid-out height plus a fixed
            // 120.
            this.Height = this.gbContainer.ActualHeight + 120;

            int width = Screen.PrimaryScreen.WorkingArea.Width;    //屏幕宽
            int height = Screen.PrimaryScreen.WorkingArea.Height;  //屏幕高

            this.WindowStartupLocation = WindowStartupLocation.Manual;
            // Centers the window on the primary screen's working area; for example, a 1920-wide
            // area and a 600-wide window give Left = (1920 - 600) / 2 = 660.
            this.Left = (width - this.Width) / 2;
            this.Top = (height - this.Height) / 2;

        }

        /// <summary>
        /// 动态生成控件
        /// </summary>
        private void GenerateControl()
        {
            if (InputList != null)
            {
                int i = 0;
                // int.Parse throws FormatException on a non-numeric number, and nothing in the
                // constructor catches it. This sort fixes the order that btnOK_Click relies on
                // when it pairs the i-th grid with InputList[i].
                this.InputList = InputList.OrderBy(r => int.Parse(r.number)).ToList();
                foreach (var item in InputList)
                {
                    Grid grid = new Grid();

                    // Three columns: a 120-wide label column, a star column that takes the
                    // remaining width for the input control, and an empty 20-wide column at the
                    // right.
                    ColumnDefinition columnDefinition = new ColumnDefinition();
                    columnDefinition.Width = new GridLength(120);
                    ColumnDefinition columnDefinition2 = new ColumnDefinition();
                    columnDefinition2.Width = new GridLength(1, GridUnitType.Star);
                    ColumnDefinition columnDefinition3 = new ColumnDefinition();
                    columnDefinition3.Width = new GridLength(20);
                    grid.ColumnDefinitions.Add(columnDefinition);
                    grid.ColumnDefinitions.Add(columnDefinition2);
                    grid.ColumnDefinitions.Add(columnDefinition3);

                    //创建一个Grid 目的是为了在父控件中垂直显示
                    //如果是第一行需要 设置 第一行离Grid顶部间距为0
                    if (i == 0)
                    {
                        grid.Margin = new Thickness(20, 0, 0, 0);
                    }
                    else
                    {
                        grid.Margin = new Thickness(20, 8, 0, 0);
                    }

                    //创建Label控件
                    System.Windows.Controls.Label lable = new System.Windows.Controls.Label();
                    lable.Content = item.label;
                    lable.SetValue(Grid.ColumnProperty, 0);
                    // The label is added first, so for every handled type the input control is
                    // Children[1], the index btnOK_Click reads back.
                    grid.Children.Add(lable);

                    switch (item.type)
                    {
                        case "input":
                            //如果是输入框类型

                            //创建输入框
                            Fluent.TextBox textbox = new Fluent.TextBox();
                            textbox.Margin = new Thickness(8, 0, 0, 0);
                            // The JSON value is the default text; a saved entry with the same name
                            // replaces it.
                            textbox.Text = item.value;

                            OutputModel browseOutMoel = this.configList?.Where(x => x.name == item.name).FirstOrDefault();
                            if (browseOutMoel != null)
                            {
                                textbox.Text = browseOutMoel.value;
                            }
                            textbox.SetValue(Grid.ColumnProperty, 1);
                            grid.Children.Add(textbox);
                            break;
                        case "radio":
                            //如果是radio类型

                            //创建StackPanel
                            StackPanel radioPanl = new StackPanel();
                            // The option buttons sit in a horizontal StackPanel inside an
                            // auto-scrolling ScrollViewer, so btnOK_Click has to go through
                            // ScrollViewer.Content to reach them.
                            ScrollViewer radioScroll = new ScrollViewer();
                            radioScroll.CanContentScroll = true;
                            radioScroll.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                            radioScroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                            radioScroll.Content = radioPanl;
                            radioPanl.Margin = new Thickness(8, 0, 0, 0);
                            radioPanl.CanHorizontallyScroll = true;
                            radioPanl.CanVerticallyScroll = true;
                            radioPanl.Orientation = System.Windows.Controls.Orientation.Horizontal;
                            radioScroll.SetValue(Grid.ColumnProperty, 1);
                            grid.Children.Add(radioScroll);

                            if (!string.IsNullOrWhiteSpace(item.value))
                            {
                                // Options come from the comma-separated value, e.g. "Yes,No" gives
                                // two buttons; nothing is trimmed, so "Yes, No" makes an option "
                                // No".
                                string[] radioItems = item.value.Split(',');
                                for (int radioIndex = 0; radioIndex < radioItems.Length; radioIndex++)
                                {
                                    string str = radioItems[radioIndex];
                                    Fluent.RadioButton radioButton = new Fluent.RadioButton();
                                    radioButton.Header = str;
                                    radioButton.Margin = new Thickness(0, 0, 5, 0);
                                    // A button is pre-checked only when a saved entry matches both
                                    // the field name and this exact option text.
                                    OutputModel thisSelectedItem = this.configList?.Where(x => x.value == str && x.name==item.name).FirstOrDefault();
                                    if (thisSelectedItem != null)
                                    {
                                        radioButton.IsChecked = true;
                                    }
                                    radioPanl.Children.Add(radioButton);
                                }
                            }
                            break;
                        case "comboBox":

                            //如果类型是comboBox
                            //创建 comboBox
                            Fluent.ComboBox comboBox = new Fluent.ComboBox();
                            comboBox.Margin = new Thickness(8, 0, 0, 0);
                            comboBox.SetValue(Grid.ColumnProperty, 1);
                            grid.Children.Add(comboBox);

                            if (!string.IsNullOrWhiteSpace(item.value))
                            {
                                string[] comboboxItems = item.value.Split(',');
                                for (int comboboxIndex = 0; comboboxIndex < comboboxItems.Length; comboboxIndex++)
                                {
                                    string str = comboboxItems[comboboxIndex];
                                    comboBox.Items.Add(str);
                                }
                                // SelectedItem is matched against the string items added above, so
                                // a saved value that is no longer an option leaves nothing
                                // selected, and OK then refuses the row.
                                OutputModel thisSelectedItem = this.configList?.Where(x => x.name == item.name).FirstOrDefault();
                                if (thisSelectedItem != null)
                                {
                                    comboBox.SelectedItem = thisSelectedItem.value;
                                }
                            }

                            break;
                        case "checkbox":

                            //如果类型是checkbox
                            //创建StackPanel
                            StackPanel cheakboxPanl = new StackPanel();
                            // Same ScrollViewer-around-StackPanel layout as the radio rows;
                            // btnOK_Click depends on this nesting.
                            var scrollView = new ScrollViewer();
                            scrollView.CanContentScroll = true;
                            scrollView.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
                            scrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                            scrollView.Content = cheakboxPanl;

                            cheakboxPanl.Margin = new Thickness(8, 0, 0, 0);
                            cheakboxPanl.CanHorizontallyScroll = true;
                            cheakboxPanl.CanVerticallyScroll = true;
                            cheakboxPanl.ScrollOwner = new ScrollViewer();
                            cheakboxPanl.FlowDirection = System.Windows.FlowDirection.LeftToRight;
                            cheakboxPanl.Orientation = System.Windows.Controls.Orientation.Horizontal;
                            scrollView.SetValue(Grid.ColumnProperty, 1);
                            grid.Children.Add(scrollView);
                            if (!string.IsNullOrWhiteSpace(item.value))
                            {
                                string[] cheakboxItems = item.value.Split(',');
                                for (int cheakboxIndex = 0; cheakboxIndex < cheakboxItems.Length; cheakboxIndex++)
                                {
                                    string str = cheakboxItems[cheakboxIndex];
                                    Fluent.CheckBox cheakbox = new Fluent.CheckBox();
                                    cheakbox.Header = str;
                                    cheakbox.VerticalAlignment = VerticalAlignment.Center;
                                    cheakbox.Margin = new Thickness(5, 0, 5, 0);

                                    OutputModel thisSelectedItem = this.configList?.Where(z => z.name == item.name).FirstOrDefault();
                                    // The saved value is the comma-joined list of checked options,
                                    // so a box is checked when its text appears in that list; e.g.
                                    // a saved "A,C" checks A and C but not B.
                                    if (thisSelectedItem != null && thisSelectedItem.value.Split(',').Contains(str))
                                    {
                                        cheakbox.IsChecked = true;
                                    }

                                    cheakboxPanl.Children.Add(cheakbox);
                                }
                            }
                            break;
                        case "attachment":
                            // Attachment fields take no default from the JSON; only a saved entry
                            // sets the path.
                            var attachControl = new AttachmentControl();
                            attachControl.Margin = new Thickness(8, 0, 0, 0);

                            attachControl.SetValue(Grid.ColumnProperty, 1);
                            grid.Children.Add(attachControl);
                            OutputModel attachOutMoel = this.configList?.Where( x=> x.name==item.name).FirstOrDefault();
                            if (attachOutMoel != null)
                            {
                                attachControl.Attachment = attachOutMoel.value;
                            }
                            break;
                        case "browse":
                            // The JSON value is passed as the control's location, so it becomes
                            // both the initial text and the folder the browse dialog opens at; a
                            // saved entry then overrides only the text.
                            var browseControl = new BroswerControl(item.value);
                            browseControl.Margin = new Thickness(8, 0, 0, 0);

                            browseControl.SetValue(Grid.ColumnProperty, 1);
                            grid.Children.Add(browseControl);
                            OutputModel browseOutMoel2 = this.configList?.Where(x => x.name == item.name).FirstOrDefault();
                            if (browseOutMoel2 != null)
                            {
                                browseControl.TxtValue = browseOutMoel2.value;
                            }
                            break;
                        // Unknown types get a row with just the label; btnOK_Click skips them as
                        // well.
                        default:
                            break;
                    }

                    this.ParameterPanl.Children.Add(grid);
                    i += 1;
                }
            }

            // Saved entries named storePath and outputFileName fill the fixed text boxes rather
            // than generated rows.
            OutputModel storePath = this.configList?.Where(r => r.name == "storePath").FirstOrDefault();
            if (storePath != null)
            {
                this.txtStorePath.Text = storePath.value;
            }
            OutputModel storePath2 = this.configList?.Where(r => r.name == "outputFileName").FirstOrDefault();
            if (storePath2 != null)
            {
                this.txtOutputName.Text = storePath2.value;
            }
        }

        /// <summary>
        /// 解析数据
        /// </summary>
        /// <param name="json"></param>
        private void ParseJson(string json)
        {
            try
            {
                // Malformed JSON is logged and rethrown, so the window cannot be constructed; the
                // literal null leaves InputList null and no rows are generated.
                this.InputList = JsonConvert.DeserializeObject<List<InputModel>>(json);
            }
            catch (Exception ex)
            {
                NLogger.Default.Error("ParseJson Error:", ex);
                throw ex;
            }
        }


        /// <summary>
        /// 弹框显示OK
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // One counter walks both the panel children and InputList, pairing the i-th grid with
            // the i-th sorted field.
            int i = 0;
            try
            {
                //遍历数据
                for (; i < this.ParameterPanl.Children.Count; i++)
                {
                    var item = this.ParameterPanl.Children[i];
                    if (item is Grid)
                    {
                        Grid grid = item as Grid;

                        //每个Grid包含两个控件,label和相应的 控件,
                        //创建InputModel保存数据
                        InputModel row = this.InputList[i];

                        // Input, radio, comboBox and browse rows are required: the first empty one
                        // shows the warning with the field's label and returns without writing
                        // anything. Rows already processed keep their new values in InputList.
                        switch (row.type)
                        {
                            case "checkbox":

                                //如果是checkbook 则拼接所有中勾选项的结果
                                ScrollViewer scroller = grid.Children[1] as ScrollViewer;
                                StackPanel scrollStack = scroller.Content as StackPanel;
                                StringBuilder strBuilder = new StringBuilder();
                                foreach (var child in scrollStack.Children)
                                {
                                    var cb = child as Fluent.CheckBox;
                                    if (cb != null)
                                    {
                                        if (cb.IsChecked == true)
                                        {
                                            strBuilder.Append(cb.Header?.ToString() + ",");
                                        }
                                    }
                                }
                                // Checked boxes are joined with commas and the trailing comma is
                                // trimmed, e.g. A and C checked give "A,C," and then "A,C"; with
                                // none checked the value is an empty string, which is allowed.
                                string str = strBuilder.ToString().TrimEnd(',');
                                row.value = str;
                                this.txtWarn.Visibility = Visibility.Hidden;
                                continue;
                            case "input":
                                //如果是输入框则取出输入框内容
                                Fluent.TextBox textbox = grid.Children[1] as Fluent.TextBox;
                                // Only empty text blocks saving; text made only of spaces is
                                // accepted.
                                if (string.IsNullOrEmpty(textbox.Text))
                                {
                                    this.txtWarn.Text = this.InputList[i].label + "输入不能为空";
                                    this.txtWarn.Visibility = Visibility.Visible;
                                    return;
                                }
                                else
                                {
                                    this.txtWarn.Visibility = Visibility.Hidden;
                                }

                                row.value = textbox.Text == null ? "null" : textbox.Text.ToString();
                                continue;
                            case "radio":

                                //如果是 则取出所有中勾选项的结果
                                ScrollViewer radioScroller = grid.Children[1] as ScrollViewer;

                                StackPanel radioScrollStack = radioScroller.Content as StackPanel;
                                StringBuilder radioStrBuilder = new StringBuilder();
                                foreach (var child in radioScrollStack.Children)
                                {
                                    var cb = child as Fluent.RadioButton;
                                    if (cb != null)
                                    {
                                        if (cb.IsChecked == true)
                                        {
                                            // Headers are appended with no separator; with one
                                            // button checked this is just that option's text.
                                            radioStrBuilder.Append(cb.Header);
                                        }
                                    }
                                }
                                // Because this is a whitespace check, an option whose text is only
                                // spaces counts as unselected.
                                if (string.IsNullOrWhiteSpace(radioStrBuilder.ToString()))
                                {
                                    this.txtWarn.Text = this.InputList[i].label + "选择不能为空";
                                    this.txtWarn.Visibility = Visibility.Visible;
                                    return;
                                }

                                string str2 = radioStrBuilder.ToString();
                                row.value = str2;
                                this.txtWarn.Visibility = Visibility.Hidden;
                                continue;
                            case "comboBox":
                                //如果是combobox 取出选中的结果
                                Fluent.ComboBox comboBox3 = grid.Children[1] as Fluent.ComboBox;
                                if (comboBox3.SelectedItem == null)
                                {
                                    this.txtWarn.Text = this.InputList[i].label + "选择不能为空";
                                    this.txtWarn.Visibility = Visibility.Visible;
                                    return;
                                }
                                string str3 = comboBox3.SelectedItem.ToString();
                                row.value = str3;
                                this.txtWarn.Visibility = Visibility.Hidden;
                                continue;
                            case "attachment":
                                var attach = grid.Children[1] as AttachmentControl;
                                // Attachments are optional; a null path becomes an empty string
                                // when the pairs are built below.
                                row.value = attach.Attachment;
                                this.txtWarn.Visibility = Visibility.Hidden;
                                continue;
                            case "browse":
                                var browseControl = grid.Children[1] as BroswerControl;

                                // Only an empty path blocks saving; text made only of spaces is
                                // accepted.
                                if (string.IsNullOrEmpty(browseControl.TxtValue))
                                {
                                    this.txtWarn.Text = this.InputList[i].label + "不能为空";
                                    this.txtWarn.Visibility = Visibility.Visible;
                                    return;
                                }
                                row.value = browseControl.TxtValue;
                                continue;
                            default:
                                continue;
                        }
                    }

                }

                //migrate data to the existing list

                List<OutputModel> innerconfigList = new List<OutputModel>();
                // Every field is written in sorted order as a name/value pair, and null values
                // become empty strings so no pair carries null.
                foreach (var row in this.InputList)
                {
                    if (row.value == null)
                    {
                        row.value = string.Empty;
                    }
                    OutputModel model = new OutputModel()
                    {
                        name = row.name,
                        value = row.value
                    };
                    innerconfigList.Add(model);
                }

                // The two fixed boxes are saved only when not blank, so a cleared box drops its
                // entry and nothing pre-fills it next time.
                if (!string.IsNullOrWhiteSpace(this.txtStorePath.Text))
                {
                    OutputModel outOutPath = new OutputModel()
                    {
                        name = "storePath",
                        value = this.txtStorePath.Text
                    };
                    innerconfigList.Add(outOutPath);
                }
                if (!string.IsNullOrWhiteSpace(this.txtOutputName.Text))
                {
                    OutputModel outFileName = new OutputModel()
                    {
                        name = "outputFileName",
                        value = this.txtOutputName.Text
                    };
                    innerconfigList.Add(outFileName);

                }

                //保存成json
                this.outJson = JsonConvert.SerializeObject(innerconfigList);
                //保存结果到配置文件

                //创建文件夹

                if (!System.IO.Directory.Exists(this.saveLocation))
                {
                    System.IO.Directory.CreateDirectory(this.saveLocation);
                }

                string filePath = this.saveLocation + "\\" + configName;

                // The old file is deleted first because OpenOrCreate does not truncate: writing
                // shorter JSON over a longer file would leave the old tail behind and break the
                // array.
                if (System.IO.File.Exists(filePath))
                {
                    System.IO.File.Delete(filePath);
                }

                using (System.IO.FileStream fw = System.IO.File.Open(filePath, System.IO.FileMode.OpenOrCreate))
                {
                    byte[] jsons = Encoding.UTF8.GetBytes(this.outJson);
                    fw.Write(jsons, 0, jsons.Length);
                    fw.Flush();
                }

                // Setting DialogResult closes a window opened with ShowDialog and makes it return
                // true; this line is reached only after the file has been written.
                this.DialogResult = true;

            }
            catch (Exception ex)
            {
                // Any exception is only logged; the user sees no message and the window stays
                // open.
                NLogger.Default.Error("Set Value Error", ex);
            }
        }
        //选择路径
        private void btnBroswer_Click(object sender, RoutedEventArgs e)
        {
            // Works like the folder picker in BroswerControl but writes into txtStorePath, and it
            // starts at the configuration folder rather than at the current store path.
            FolderBrowserDialog directoriesDlg = new FolderBrowserDialog();
            if (!string.IsNullOrEmpty(this.saveLocation))
            {
                directoriesDlg.SelectedPath = this.saveLocation;
            }

            if (directoriesDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtStorePath.Text = directoriesDlg.SelectedPath;
            }

        }
        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            // Closing without OK leaves DialogResult unset, so ShowDialog returns false.
            this.Close();
        }
    }
}
