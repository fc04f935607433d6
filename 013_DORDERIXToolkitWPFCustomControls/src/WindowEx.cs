/*
 * Window with its own chrome, styled by the default style for WindowEx. Its template must hold a
 * header Border plus minimize, change-state and close ButtonEx parts, and a missing part throws
 * when the template is applied. Dragging the header moves the window, and double-clicking it
 * toggles maximized, as the change-state button does. Close runs BtnCloseCommand when one is set
 * and otherwise closes the window. The border thickness follows the window state: it is set once
 * when the template applies and again on every state change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace DORDERIX.Toolkit.WPF.CustomControls
{
    public class WindowEx:Window
    {
        #region 字段
        private ButtonEx _btnChangeState;

        /// <summary>
        /// No logic in this class reads WindowType.
        /// </summary>
        public static readonly DependencyProperty WindowTypeProperty =
            DependencyProperty.Register("WindowType", typeof(WindowTypeEnum), typeof(WindowEx), new PropertyMetadata(WindowTypeEnum.Normal));

        public static readonly DependencyProperty LogoProperty =
            DependencyProperty.Register("Logo", typeof(ImageSource), typeof(WindowEx));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(WindowEx));

        /// <summary>
        /// The default header height is 38. The literal must be a double, because a default whose
        /// type differs from the registered type makes registration throw.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty =
            DependencyProperty.Register("HeaderHeight", typeof(double), typeof(WindowEx),new PropertyMetadata(38.0));

        /// <summary>
        /// Despite the Is prefix, these hold Visibility values and default to Collapsed, so the
        /// hide and change-state buttons stay hidden unless set. The close button has no such
        /// property.
        /// </summary>
        public static readonly DependencyProperty IsBtnHideVisibleProperty =
            DependencyProperty.Register("IsBtnHideVisible", typeof(Visibility), typeof(WindowEx),
            new FrameworkPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty IsBtnChangeStateVisibleProperty =
            DependencyProperty.Register("IsBtnChangeStateVisible", typeof(Visibility), typeof(WindowEx),
            new FrameworkPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// When set, this replaces the built-in close; see BtnClose_Click.
        /// </summary>
        public static readonly DependencyProperty BtnCloseCommandProperty =
            DependencyProperty.Register("BtnCloseCommand", typeof(ICommand), typeof(WindowEx));

        #endregion

        #region 构造函数
        static WindowEx()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowEx), new FrameworkPropertyMetadata(typeof(WindowEx)));
        }
        #endregion

        #region 属性
        public WindowTypeEnum WindowType
        {
            get { return (WindowTypeEnum)this.GetValue(WindowTypeProperty); }
            set { this.SetValue(WindowTypeProperty, value); }
        }
        public ImageSource Logo
        {
            get { return (ImageSource)this.GetValue(LogoProperty); }
            set { this.SetValue(LogoProperty, value); }
        }
        public object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }
        public double HeaderHeight
        {
            get { return (double)this.GetValue(HeaderHeightProperty); }
            set { this.SetValue(HeaderHeightProperty, value); }
        }
        public Visibility IsBtnHideVisible
        {
            get { return (Visibility)this.GetValue(IsBtnHideVisibleProperty); }
            set { this.SetValue(IsBtnHideVisibleProperty, value); }
        }
        public Visibility IsBtnChangeStateVisible
        {
            get { return (Visibility)this.GetValue(IsBtnChangeStateVisibleProperty); }
            set { this.SetValue(IsBtnChangeStateVisibleProperty, value); }
        }
        public ICommand BtnCloseCommand
        {
            get { return (ICommand)this.GetValue(BtnCloseCommandProperty); }
            set { this.SetValue(BtnCloseCommandProperty, value); }
        }
        #endregion

        #region 控件状态变更
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Border borderHeader = this.Template.FindName("PART_Header", this) as Border;
            if (borderHeader == null)
            {
                throw new Exception("PART_Header template is missing!");
            }
            borderHeader.MouseLeftButtonDown += BorderHeader_MouseLeftButtonDown;
            
            ButtonEx btnHide = this.Template.FindName("PART_BtnHide", this) as ButtonEx;
            if (btnHide == null)
            {
                throw new Exception("PART_BtnHide template is missing!");
            }
            btnHide.Click += BtnHide_Click;

            _btnChangeState = this.Template.FindName("PART_BtnChangeState", this) as ButtonEx;
            if (_btnChangeState == null)
            {
                throw new Exception("PART_BtnChangeState template is missing!");
            }
            _btnChangeState.Click += BtnChangeState_Click;

            ButtonEx btnClose = this.Template.FindName("PART_BtnClose", this) as ButtonEx;
            if (btnClose == null)
            {
                throw new Exception("PART_BtnClose template is missing!");
            }
            btnClose.Click += BtnClose_Click;

            // The handler is attached before the direct call below, which applies the border for
            // the window's present state. The handler reads neither argument, so null is passed
            // for both.
            this.StateChanged += WindowEx_StateChanged;
            WindowEx_StateChanged(null, null);
        }
        #endregion

        #region 控件相关事件处理函数
        private void BtnHide_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }
        private void BtnChangeState_Click(object sender, RoutedEventArgs e)
        {
            ChangeWindowState();
        }

        /// <summary>
        /// DragMove needs the left button held, which is true inside this handler. The second press
        /// of a double-click arrives with ClickCount 2 and toggles the state; the first press has
        /// already started and finished a drag.
        /// </summary>
        private void BorderHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                this.DragMove();
            }

            if (e.ClickCount == 2)
            {
                ChangeWindowState();
            }
        }

        /// <summary>
        /// The command gets an empty string as its parameter. On that path Close is not called, so
        /// the command must close the window itself.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            if (this.BtnCloseCommand == null)
            {
                this.Close();
            }
            else
            {
                this.BtnCloseCommand.Execute("");
            }
        }

        /// <summary>
        /// The border is 7 units while maximized and 0 in Normal or Minimized.
        /// </summary>
        private void WindowEx_StateChanged(object sender, EventArgs e)
        {
            if (WindowState.Maximized == this.WindowState)
            {
                this.BorderThickness = new System.Windows.Thickness(7);
            }
            else
            {
                this.BorderThickness = new System.Windows.Thickness(0);
            }
        }

        /// <summary>
        /// A minimized window counts as not maximized, so toggling it maximizes the window.
        /// </summary>
        private void ChangeWindowState()
        {
            if (WindowState.Maximized == this.WindowState)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
            }
        }
        #endregion
    }
}
