/*
 * OnSelectionChanged raises SelectionChanging with fresh arguments. It marks the routed event
 * handled when code made the change or the handler cancelled it. On cancel, it restores the
 * removed item through setSelectindex.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace Lib.Controls
{
    /// <summary>
    /// SelectionChanging 的参数，Cancel 为 true 时退回原来的选项
    /// </summary>
    public class SelectionChangingEventArgs : CancelEventArgs
    {
    }

    public delegate void SelectionChangingEventHandler(object sender, SelectionChangingEventArgs e);

    /// <summary>
    /// 下拉框。选项变化时（SelectedIndex 已是新值）先发 SelectionChanging，可取消；
    /// setSelectindex 由代码设置选项，不发 SelectionChanging 和 SelectionChanged。
    /// </summary>
    public class TComboBox : ComboBox
    {
        private bool isCodeSet = false;

        public int iTg { get; set; }

        public event SelectionChangingEventHandler SelectionChanging;

        public void setSelectindex(int index)
        {
            isCodeSet = true;
            try
            {
                SelectedIndex = index;
            }
            finally
            {
                isCodeSet = false;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            SelectionChangingEventArgs args = new SelectionChangingEventArgs();
            if (!isCodeSet && SelectionChanging != null)
                SelectionChanging(this, args);
            // 已处理的路由事件不再交给 SelectionChanged 的处理者
            e.Handled = isCodeSet || args.Cancel;
            base.OnSelectionChanged(e);
            if (args.Cancel)
                setSelectindex(e.RemovedItems.Count > 0 ? Items.IndexOf(e.RemovedItems[0]) : -1);
        }
    }
}
