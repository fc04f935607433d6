/*
 * Pager control built from five template parts: previous and next buttons, a digits-only go-to
 * text box inside a panel, and a ListBox of page labels with ... gaps. The current and previous
 * page are kept in private fields. Each way of navigating (the buttons, Enter in the text box,
 * picking a list item) updates them and calls PageChangedHandle. That method rebuilds the button
 * state and the label list, then executes PageChangedCommand with the new page and raises
 * CurrentPageChanged. Setting PageCount resets to page 1 and rebuilds, but raises neither
 * notification.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DORDERIX.Toolkit.WPF.CustomControls
{
    public class TurnPage : Control
    {
        #region 字段
        /// <summary>
        /// Label for a run of hidden pages. It does not parse as an int, so selecting it in the
        /// list changes nothing.
        /// </summary>
        private const string _defaultText = "...";
        /// <summary>
        /// The current page, 1-based once PageCount has changed at least once. Until then it stays
        /// 0, which leaves the previous button disabled.
        /// </summary>
        private int _pageIndexCur;
        private int _pageIndexOld;

        private Button _btnPreview;
        private Button _btnNext;
        private TextBox _textBoxGoto;
        private StackPanel _stackPanelGoto;
        private ListBox _listBox;
        /// <summary>
        /// Labels bound to the list box. InitPageBtn clears and refills this same collection, so
        /// ItemsSource is assigned only once.
        /// </summary>
        private ObservableCollection<string> _packInfoPageList = new ObservableCollection<string>();

        /// <summary>
        /// Default label text shown around the total. No paging logic in this class reads these
        /// properties or Total.
        /// </summary>
        public static readonly DependencyProperty TotalDescPrefixProperty =
           DependencyProperty.Register("TotalDescPrefix", typeof(string), typeof(TurnPage), new PropertyMetadata("共"));

        public static readonly DependencyProperty TotalDescPostfixProperty =
           DependencyProperty.Register("TotalDescPostfix", typeof(string), typeof(TurnPage), new PropertyMetadata("页"));

        public static readonly DependencyProperty TotalProperty =
            DependencyProperty.Register("Total", typeof(int), typeof(TurnPage), new PropertyMetadata(0));

        /// <summary>
        /// The Current getter returns _pageIndexCur and never reads this property, so the property
        /// keeps its default 0 unless it is set from outside.
        /// </summary>
        public static readonly DependencyProperty CurrentProperty =
           DependencyProperty.Register("Current", typeof(int), typeof(TurnPage), new PropertyMetadata(0));

        /// <summary>
        /// The callback fires only when the value actually changes, so assigning the same count
        /// again does not reset the page.
        /// </summary>
        public static readonly DependencyProperty PageCountProperty =
           DependencyProperty.Register("PageCount", typeof(int), typeof(TurnPage), new PropertyMetadata(0, OnPageCountChanged));

        public static readonly DependencyProperty GotoPageDescProperty =
           DependencyProperty.Register("GotoPageDesc", typeof(string), typeof(TurnPage), new PropertyMetadata("跳转"));

        public static readonly DependencyProperty GotoPageUnitProperty =
           DependencyProperty.Register("GotoPageUnit", typeof(string), typeof(TurnPage));

        /// <summary>
        /// Executed with the new 1-based page number, boxed as an int, after each navigation.
        /// </summary>
        public static readonly DependencyProperty PageChangedCommandProperty =
            DependencyProperty.Register("PageChangedCommand", typeof(ICommand), typeof(TurnPage));

        /// <summary>
        /// Bubbles with plain RoutedEventArgs, so handlers read the page from Current.
        /// </summary>
        public static readonly RoutedEvent CurrentPageChangedEvent =
            EventManager.RegisterRoutedEvent("CurrentPageChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventArgs), typeof(TurnPage));
        #endregion

        #region 构造函数
        static TurnPage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TurnPage), new FrameworkPropertyMetadata(typeof(TurnPage)));
        }
        #endregion

        #region 方法
        /// <summary>
        /// Each required part is looked up by name, and a missing one throws. If PageCount was
        /// already set, the label list is filled before this runs, because InitPageBtn works on the
        /// collection alone.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _btnPreview = Template.FindName("PART_BtnPreview", this) as Button;
            if (_btnPreview == null)
            {
                throw new Exception("PART_Button template is missing!");
            }
            _btnPreview.Click += BtnPreview_Click;

            _btnNext = Template.FindName("PART_BtnNext", this) as Button;
            if (_btnNext == null)
            {
                throw new Exception("PART_Button template is missing!");
            }
            _btnNext.Click += BtnNext_Click;

            _textBoxGoto = Template.FindName("PART_TextBoxGoto", this) as TextBox;
            if (_textBoxGoto == null)
            {
                throw new Exception("PART_TextBoxGoto template is missing!");
            }
            _textBoxGoto.PreviewTextInput += TextBoxGoto_PreviewTextInput;
            _textBoxGoto.KeyDown += TextBoxGoto_KeyDown;

            _stackPanelGoto = Template.FindName("PART_StackPanelGoto", this) as StackPanel;
            if (_stackPanelGoto == null)
            {
                throw new Exception("PART_StackPanelGoto template is missing!");
            }

            _listBox = Template.FindName("PART_ListBox", this) as ListBox;
            if (_listBox == null)
            {
                throw new Exception("PART_ListBox template is missing!");
            }

            // Runs here because a PageCount set before the template existed found these parts null
            // and skipped them.
            ResetTurnBtnState();
            _listBox.ItemsSource = _packInfoPageList;
            _listBox.SelectionChanged += ListBox_SelectionChanged;
            // Selecting after subscribing does no harm. With page 1 current, the item 1 is
            // selected, and SelectionChanged sees that it equals _pageIndexCur and does nothing.
            _listBox.SelectedItem = _pageIndexCur.ToString();
        }

        private static void OnPageCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TurnPage currentCtrl = d as TurnPage;
            if (currentCtrl == null)
            {
                return;
            }

            // Every count change returns to page 1, even when the old page still fits, and
            // _pageIndexOld becomes 0.
            currentCtrl._pageIndexOld = 0;
            currentCtrl._pageIndexCur = 1;
            currentCtrl.PageCountChanged();
        }
        #endregion

        #region 属性
        public string TotalDescPrefix
        {
            get { return (string)this.GetValue(TotalDescPrefixProperty); }
            set { this.SetValue(TotalDescPrefixProperty, value); }
        }

        public string TotalDescPostfix
        {
            get { return (string)this.GetValue(TotalDescPostfixProperty); }
            set { this.SetValue(TotalDescPostfixProperty, value); }
        }

        public int Total
        {
            get { return (int)this.GetValue(TotalProperty); }
            set { this.SetValue(TotalProperty, value); }
        }

        public int Current
        {
            get { return _pageIndexCur; }
        }

        public int PageCount
        {
            get { return (int)this.GetValue(PageCountProperty); }
            set { this.SetValue(PageCountProperty, value); }
        }

        public string GotoPageDesc
        {
            get { return (string)this.GetValue(GotoPageDescProperty); }
            set { this.SetValue(GotoPageDescProperty, value); }
        }

        public string GotoPageUnit
        {
            get { return (string)this.GetValue(GotoPageUnitProperty); }
            set { this.SetValue(GotoPageUnitProperty, value); }
        }

        public ICommand PageChangedCommand
        {
            get { return (ICommand)this.GetValue(PageChangedCommandProperty); }
            set { this.SetValue(PageChangedCommandProperty, value); }
        }

        public event RoutedEventHandler CurrentPageChanged
        {
            add { this.AddHandler(CurrentPageChangedEvent, value); }
            remove { this.RemoveHandler(CurrentPageChangedEvent, value); }
        }
        #endregion

        #region 加载事件
        /// <summary>
        /// There is no lower-bound check here. ResetTurnBtnState disables this button on page 1,
        /// and likewise the next button on the last page.
        /// </summary>
        private void BtnPreview_Click(object sender, RoutedEventArgs e)
        {
            _pageIndexOld = _pageIndexCur;
            _pageIndexCur--;
            PageChangedHandle();
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            _pageIndexOld = _pageIndexCur;
            _pageIndexCur++;
            PageChangedHandle();
        }

        /// <summary>
        /// Cancels any typed chunk that contains a non-digit. Pasted text does not pass through
        /// this event, so the Enter handler still has to cope with unparseable text.
        /// </summary>
        private void TextBoxGoto_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Clamps the typed number into 1..PageCount and writes the clamped value back to the box.
        /// With 12 pages, 40 becomes 12 and 0 becomes 1; empty text, or a number too large for int,
        /// also becomes 1.
        /// </summary>
        private void TextBoxGoto_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
            {
                return;
            }

            if (e.Key == Key.Return)   // only on enter press
            {
                int outputNum;
                if (!int.TryParse(tb.Text, out outputNum))
                {
                    outputNum = 1;
                    ResetGotoNum(tb, outputNum);
                }

                if (outputNum < 1)
                {
                    outputNum = 1;
                    ResetGotoNum(tb, outputNum);
                }

                if (outputNum > PageCount)
                {
                    outputNum = PageCount;
                    ResetGotoNum(tb, outputNum);
                }

                // Entering the page already shown raises neither the command nor the event.
                if (_pageIndexCur != outputNum)
                {
                    _pageIndexOld = _pageIndexCur;
                    _pageIndexCur = outputNum;
                    PageChangedHandle();
                }
            }
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int outputNum;

            // Ignores a cleared selection, a ... item, and the page that is already current.
            if (_listBox.SelectedItem != null
                && int.TryParse(_listBox.SelectedItem.ToString(), out outputNum)
                && outputNum != _pageIndexCur)
            {
                _pageIndexOld = _pageIndexCur;
                _pageIndexCur = outputNum;
                PageChangedHandle();
            }
        }
        #endregion

        #region 方法
        /// <summary>
        /// The SelectionChanged handler is detached while the list is cleared and refilled, so the
        /// dropped selection and the re-selection of the current page's label never reach
        /// ListBox_SelectionChanged. Re-selecting keeps the highlight on the current page.
        /// </summary>
        private void PageCountChanged()
        {
            ResetTurnBtnState();
            if (_listBox != null)
            {
                _listBox.SelectionChanged -= ListBox_SelectionChanged;
            }
            InitPageBtn();
            if (_listBox != null)
            {
                _listBox.SelectedItem = _pageIndexCur.ToString();
                _listBox.SelectionChanged += ListBox_SelectionChanged;
            }
        }

        /// <summary>
        /// The go-to panel shows only when there is more than one page. With no pages both arrows
        /// collapse. Otherwise both show and are enabled by position, so page 1 of 1 shows two
        /// disabled arrows.
        /// </summary>
        private void ResetTurnBtnState()
        {
            if (_stackPanelGoto != null)
            {
                _stackPanelGoto.Visibility = PageCount > 1 ? Visibility.Visible : Visibility.Collapsed;
            }

            if (PageCount == 0)
            {
                if (_btnPreview != null)
                {
                    _btnPreview.Visibility = Visibility.Collapsed;
                }

                if (_btnNext != null)
                {
                    _btnNext.Visibility = Visibility.Collapsed;
                }

                return;
            }

            if (_btnPreview != null)
            {
                _btnPreview.Visibility = Visibility.Visible;
                _btnPreview.IsEnabled = _pageIndexCur > 1;
            }

            if (_btnNext != null)
            {
                _btnNext.Visibility = Visibility.Visible;
                _btnNext.IsEnabled = _pageIndexCur < PageCount;
            }
        }

        /// <summary>
        /// Builds at most seven labels, and the current page is always among them. Up to 7 pages,
        /// every page is listed. Otherwise a page from 5 to PageCount-4 (10 of 20) gives 1, 2, ...,
        /// 10, ..., 19, 20. If that fails, a page of at least PageCount-4 (18 of 20) gives 1, ...,
        /// 16 to 20. Any other page (3 of 20) gives 1 to 5, ..., 20.
        /// </summary>
        private void InitPageBtn()
        {
            _packInfoPageList.Clear();
            if (PageCount <= 7)
            {
                for (int i = 1; i <= PageCount; i++)
                {
                    _packInfoPageList.Add(i.ToString());
                }
                return;
            }

            if (_pageIndexCur + 3 < PageCount && _pageIndexCur - 3 > 1)
            {
                _packInfoPageList.Add("1");
                _packInfoPageList.Add("2");
                _packInfoPageList.Add(_defaultText);
                _packInfoPageList.Add(_pageIndexCur.ToString());
                _packInfoPageList.Add(_defaultText);
                _packInfoPageList.Add((PageCount - 1).ToString());
                _packInfoPageList.Add(PageCount.ToString());
                return;
            }

            if (_pageIndexCur + 7 < PageCount)
            {
                for (int i = 1; i <= 5; i++)
                {
                    _packInfoPageList.Add(i.ToString());
                }
                _packInfoPageList.Add(_defaultText);
                _packInfoPageList.Add(PageCount.ToString());
                return;
            }

            if (_pageIndexCur + 7 - 3 >= PageCount)
            {
                _packInfoPageList.Add("1");
                _packInfoPageList.Add(_defaultText);
                for (int i = PageCount - 5 + 1; i <= PageCount; i++)
                {
                    _packInfoPageList.Add(i.ToString());
                }
                return;
            }
            else
            {
                // Five pages from 1 to 5. With 10 pages and page 3 current,
                // the list is 1 to 5, ..., 10.
                for (int i = 1; i <= 5; i++)
                {
                    _packInfoPageList.Add(i.ToString());
                }
                _packInfoPageList.Add(_defaultText);
                _packInfoPageList.Add(PageCount.ToString());
                return;
            }
        }

        /// <summary>
        /// Rewrites the box and moves the caret to the end, so further typing appends.
        /// </summary>
        private void ResetGotoNum(TextBox tb, int num)
        {
            tb.Text = num.ToString();
            tb.SelectionStart = tb.Text.Length;
        }

        /// <summary>
        /// The list and buttons are rebuilt first, so the command and event handlers see the new
        /// Current. The command runs before the event.
        /// </summary>
        private void PageChangedHandle()
        {
            PageCountChanged();
            if (PageChangedCommand != null)
            {
                PageChangedCommand.Execute(_pageIndexCur);
            }
            RoutedEventArgs args = new RoutedEventArgs(CurrentPageChangedEvent, this);
            this.RaiseEvent(args);
        }
        #endregion
    }
}
