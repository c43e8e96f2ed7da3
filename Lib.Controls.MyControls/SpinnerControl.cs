/*
 * Builds a DockPanel with two RepeatButtons docked right and a TextBox filling the rest. The
 * buttons ask for Value plus or minus one, and committed text is converted through onStrToValue.
 * Both paths go through raiseValueChange, which clamps to Minimum..Maximum and raises
 * onSpinValueClickChangeEvent with iTag. Nothing here changes Value or valueTxt, so the display
 * moves only when the caller writes them back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Lib.Controls
{
    /// <summary>
    /// 旋钮所编辑的 EQ 段参数；本程序的旋钮都不属于 EQ 段
    /// </summary>
    public enum EQFragType
    {
        None
    }

    public delegate void SpinValueClickChangeEventHandler(object sender, int cvalue, EQFragType etype, int itg, EventArgs e);

    public delegate bool StrToValueEventHandler(out int value, string str);

    /// <summary>
    /// 上下调节框。上下按钮和输入的文字只发 onSpinValueClickChangeEvent，带上新值；
    /// Value 和 valueTxt 由调用者按数据设置。
    /// </summary>
    public class SpinnerControl : UserControl
    {
        private TextBox txtValue = new TextBox();
        private string m_valueTxt = "";

        public int iTag { get; set; }

        /// <summary>
        /// Value is the base for the up and down steps, and the control never writes it.
        /// </summary>
        public int Value { get; set; }

        /// <summary> 上下按钮和输入的文字发出的值限制在 Minimum..Maximum 内，默认 0..255 </summary>
        public int Minimum { get; set; }

        public int Maximum { get; set; } = 255;

        public string valueTxt
        {
            get { return m_valueTxt; }
            set
            {
                m_valueTxt = value;
                txtValue.Text = value;
            }
        }

        public event SpinValueClickChangeEventHandler onSpinValueClickChangeEvent;

        /// <summary>
        /// 把输入的文字换成值，返回 false 表示文字无效；没有处理者时不能输入
        /// </summary>
        public event StrToValueEventHandler onStrToValue;

        public SpinnerControl()
        {
            RepeatButton upBtn = new RepeatButton() { Content = "▲", FontSize = 7 };
            RepeatButton downBtn = new RepeatButton() { Content = "▼", FontSize = 7 };
            // RepeatButton raises Click again while held. Value stays put until the caller updates
            // it, so every repeat asks for the same Value + 1.
            upBtn.Click += (s, e) => raiseValueChange(Value + 1);
            downBtn.Click += (s, e) => raiseValueChange(Value - 1);

            UniformGrid btnPanel = new UniformGrid() { Rows = 2, Columns = 1 };
            btnPanel.Children.Add(upBtn);
            btnPanel.Children.Add(downBtn);
            DockPanel.SetDock(btnPanel, Dock.Right);

            txtValue.VerticalContentAlignment = VerticalAlignment.Center;
            txtValue.PreviewKeyDown += (s, e) => { if (e.Key == Key.Enter) commitText(); };
            txtValue.LostKeyboardFocus += (s, e) => commitText();

            DockPanel panel = new DockPanel();
            panel.Children.Add(btnPanel);
            panel.Children.Add(txtValue);
            Content = panel;
        }

        private void commitText()
        {
            // Text equal to the last valueTxt commits nothing, so focus leaving an untouched box
            // raises no event.
            if (txtValue.Text == m_valueTxt)
                return;
            int value;
            if (onStrToValue != null && onStrToValue(out value, txtValue.Text))
                raiseValueChange(value);
            else
                txtValue.Text = m_valueTxt;
        }

        private void raiseValueChange(int value)
        {
            if (onSpinValueClickChangeEvent != null)
                onSpinValueClickChangeEvent(this, Math.Min(Maximum, Math.Max(Minimum, value)), EQFragType.None, iTag, EventArgs.Empty);
        }
    }
}
