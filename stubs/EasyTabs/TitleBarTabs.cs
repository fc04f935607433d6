// Stand-in for EasyTabs.TitleBarTabs (EasyTabs library, not served): a window with a strip of tab
// buttons ("+" asks CreateTab for a new one) above the content form of the selected tab.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace EasyTabs
{
    public abstract class TitleBarTabs : Form
    {
        protected ListWithEvents<TitleBarTab> _tabs = new ListWithEvents<TitleBarTab>();
        private readonly FlowLayoutPanel _strip = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 30, WrapContents = false, BackColor = Color.Gainsboro };
        private readonly Panel _content = new Panel { Dock = DockStyle.Fill };
        private readonly Button _add = new Button { Text = "+", Width = 30, Height = 26 };
        private readonly Thread _thread = Thread.CurrentThread;
        private readonly ManualResetEvent _running = new ManualResetEvent(false);

        protected TitleBarTabs()
        {
            Controls.Add(_content);
            Controls.Add(_strip);
            _strip.Controls.Add(_add);
            _add.Click += (s, e) => { Tabs.Add(CreateTab()); SelectedTabIndex = Tabs.Count - 1; };
            _tabs.ItemAdded += tab => OnUi(() => AddTabControls(tab));
            Application.Idle += OnFirstIdle;
        }

        public ListWithEvents<TitleBarTab> Tabs => _tabs;

        /// <summary>
        /// Only stored here; in EasyTabs it turns on Aero Peek thumbnails of the tabs in the
        /// taskbar.
        /// </summary>
        public bool AeroPeekEnabled { get; set; }

        public BaseTabRenderer TabRenderer { get; set; }

        public abstract TitleBarTab CreateTab();

        public TitleBarTab SelectedTab
        {
            get => Tabs.Find(t => t.Active);
            set => SelectedTabIndex = Tabs.IndexOf(value);
        }

        public int SelectedTabIndex
        {
            get => Tabs.FindIndex(t => t.Active);
            set => OnUi(() =>
            {
                for (int i = 0; i < Tabs.Count; i++)
                {
                    Tabs[i].Active = i == value;
                    Tabs[i].Content.Visible = i == value;
                    Tabs[i].Button.BackColor = i == value ? Color.White : Color.Gainsboro;
                }
            });
        }

        public void ResizeTabContents(TitleBarTab tab = null)
        {
            OnUi(() => (tab ?? SelectedTab)?.Content.SetBounds(0, 0, _content.ClientSize.Width, _content.ClientSize.Height));
        }

        public virtual void CloseTab(TitleBarTab closingTab)
        {
            int index = Tabs.IndexOf(closingTab);
            closingTab.Content.Close();
            _strip.Controls.Remove(closingTab.Button);
            Tabs.RemoveAt(index);
            if (Tabs.Count == 0)
                Close();
            else if (!Tabs.Exists(t => t.Active))
                SelectedTabIndex = Math.Min(index, Tabs.Count - 1);
        }

        private void AddTabControls(TitleBarTab tab)
        {
            var content = tab.Content;
            content.TopLevel = false;
            content.FormBorderStyle = FormBorderStyle.None;
            content.Dock = DockStyle.Fill;
            content.Visible = false;
            _content.Controls.Add(content);
            tab.Button.Text = content.Text;
            content.TextChanged += (s, e) => tab.Button.Text = content.Text;
            tab.Button.Click += (s, e) => SelectedTab = tab;
            _strip.Controls.Add(tab.Button);
            _strip.Controls.SetChildIndex(_add, _strip.Controls.Count - 1);
        }

        private void OnFirstIdle(object sender, EventArgs e)
        {
            Application.Idle -= OnFirstIdle;
            _running.Set();
        }

        // Tabs and windows may be asked for from other threads, also while the window is still being
        // shown: the work waits for the window's message loop and runs on its thread.
        private void OnUi(Action action)
        {
            if (Thread.CurrentThread == _thread)
            {
                action();
                return;
            }
            _running.WaitOne();
            Invoke(action);
        }
    }

    public class TitleBarTab
    {
        public TitleBarTab(TitleBarTabs parent)
        {
            Parent = parent;
        }

        public TitleBarTabs Parent { get; }

        public Form Content { get; set; }

        public bool Active { get; set; }

        public string Caption
        {
            get => Content?.Text;
            set => Content.Text = value;
        }

        internal Button Button { get; } = new Button { Width = 160, Height = 26, AutoEllipsis = true, TextAlign = ContentAlignment.MiddleLeft };
    }

    /// <summary>Stand-in for EasyTabs.ListWithEvents: a list that tells when an item is added.</summary>
    public class ListWithEvents<T> : List<T>
    {
        public event Action<T> ItemAdded;

        /// <summary>
        /// Only Add raises an event, and only when called through a ListWithEvents reference, since
        /// it hides List.Add; the EasyTabs list also reports removals.
        /// </summary>
        public new void Add(T item)
        {
            base.Add(item);
            ItemAdded?.Invoke(item);
        }
    }

    /// <summary>Stand-in for EasyTabs.TitleBarTabsApplicationContext: runs until the window closes.</summary>
    public class TitleBarTabsApplicationContext : ApplicationContext
    {
        public void Start(TitleBarTabs initialFormInstance)
        {
            MainForm = initialFormInstance;
            initialFormInstance.Show();
        }
    }

    /// <summary>Stand-in for EasyTabs.BaseTabRenderer / ChromeTabRenderer: the tab strip draws itself.</summary>
    public class BaseTabRenderer
    {
        public BaseTabRenderer(TitleBarTabs parentWindow)
        {
            ParentWindow = parentWindow;
        }

        protected TitleBarTabs ParentWindow { get; }
    }

    public class ChromeTabRenderer : BaseTabRenderer
    {
        public ChromeTabRenderer(TitleBarTabs parentWindow) : base(parentWindow)
        {
        }
    }
}
