/*
 * Repeats send actions to cover missed replies. Add runs an action at once, and a timer started at
 * class load reruns it on each tick for up to ack retries. Echo and Echo2 repeat a send
 * synchronously under the shared Lock, and only when not in TCP mode.
 */
using System;
using System.Timers;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// 用于发送命令出现的超时问题
    /// </summary>
    public static class SendAction
    {
        static readonly Timer timer;
        static Action _action;

        static int sendAck;
        static int _ack;
        public static readonly object Lock;
        static SendAction()
        {
            Lock = new object();
            timer = new Timer(2000);
            timer.Elapsed += Timer_Elapsed;
            timer.AutoReset = true;
            timer.Start();
        }
        public static void Add(Action action, int time = 2000, int ack = 3)
        {
            // One timer serves every Add call, so a new call replaces the pending action, the
            // interval and the retry count.
            timer.Interval = time;
            sendAck = 0;
            _ack = ack;
            _action = action;
            _action?.Invoke();
        }

        public static void Echo(Action action, int count = 3)
        {
            lock (Lock)
            {
                action.Invoke();
                if (!CMatrixData.IsTcpMode)
                {
                    // Outside TCP mode the action runs count more times, 40 ms apart, so the
                    // default count of 3 gives four sends in all.
                    for (int i = 0; i < count; i++)
                    {
                        System.Threading.Thread.Sleep(40);
                        action.Invoke();
                    }
                }
            }
        }

        public static void Echo2(Action action)
        {
            lock (Lock)
            {
                System.Threading.Thread.Sleep(70);
                action.Invoke();
                if (!CMatrixData.IsTcpMode)
                {
                    action.Invoke();
                    action.Invoke();
                }
            }
        }

        public static void Stop()
        {
            _action = null;
        }

        private static void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // With ack 3, ticks one to three rerun the action as sendAck climbs to 3, and tick
            // four clears it: one immediate call plus three retries.
            if (sendAck < _ack)
            {
                sendAck++;
            }
            else
            {
                _action = null;
            }
            // The field is read once, so a Stop or Add on another thread cannot null it between
            // the check and the call.
            _action?.Invoke();
        }
    }
}
