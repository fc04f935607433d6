using System;
using System.Windows.Forms;

namespace CYVARO.RPA.Plugin.Excel
{
    /// <summary>
    /// 规则对话框：按类型（公式、颜色、正则、条件）输入一条规则，确定后由 <see cref="Rule"/> 读出。
    /// </summary>
    public class FrmRule : Form
    {
        private readonly Label label = new Label { Dock = DockStyle.Top };
        private readonly TextBox input = new TextBox { Dock = DockStyle.Top };

        public FrmRule()
        {
            var ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // Enter also reaches this handler because AcceptButton performs the click; any other
            // way of closing leaves Rule null.
            ok.Click += (s, e) => Rule = input.Text;
            // Docking is laid out from the last control added, so label ends up above input.
            Controls.AddRange(new Control[] { input, label, ok });
            AcceptButton = ok;
            StartPosition = FormStartPosition.CenterScreen;
            Height = 140;
        }

        /// <summary>规则类型，显示为对话框标题。</summary>
        public string Type
        {
            get => label.Text;
            set => Text = label.Text = value;
        }

        /// <summary>确定时输入的规则；取消时为 null。</summary>
        public string Rule { get; private set; }
    }
}
