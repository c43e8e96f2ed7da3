/*
 * Lets the UI repaint during long work by running a nested dispatcher loop until the queued work
 * has been processed.
 */
using System.Windows.Threading;

namespace MatrixSystemEditor.common
{
    public static class DispatcherHelper
    {
        // 处理完消息队列中已有的消息后再返回，让界面在长操作中刷新
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            // The callback that ends the frame is queued at background priority, so it runs only
            // after the work queued at higher priority.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }
    }
}
