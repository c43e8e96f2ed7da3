/*
 * Hands a COPYDATASTRUCT payload from code in this process to the receiver most recently
 * registered under a class name. send looks the receiver up under a lock and copies the struct and
 * optional data into unmanaged memory. It then raises WndProc synchronously on the receiver's
 * captured context and frees both blocks before returning. Handlers must therefore copy what they
 * need, e.g. with getBitAry, while WndProc is still running.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace CommLibrary
{
    public class MessageEventArgs : EventArgs
    {
        public int Message;
        /// <summary> 指向 COPYDATASTRUCT，只在 WndProc 处理期间有效 </summary>
        public IntPtr lParam;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public int preWph;      //命令
        public int preWpl;      //参数
        public int midWPL;      //设备 ID
        public int cbData;      //lpData 的字节数
        public IntPtr lpData;   //附带的数据

        /// <summary>
        /// Copies cbData bytes from lpData into a new array; with cbData 0 it returns an empty
        /// array and never reads lpData.
        /// </summary>
        public byte[] getBitAry()
        {
            byte[] data = new byte[cbData];
            if (cbData > 0)
            {
                Marshal.Copy(lpData, data, 0, cbData);
            }
            return data;
        }
    }

    /// <summary>
    /// 按界面类名（或编号）登记的消息接收者。发送方与接收方都在本进程内：
    /// 消息像 SendMessage 一样立即送达，经创建接收者时的 SynchronizationContext 在其线程上引发 WndProc，
    /// 同一类名以最后创建（或 Register）的接收者为准。WndProc 的异常留在接收方，记入日志。
    /// </summary>
    public class MessageReceiver
    {
        /// <summary>
        /// Shared by all threads; every read and write locks on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, MessageReceiver> receivers = new Dictionary<string, MessageReceiver>();

        private readonly SynchronizationContext context;
        private readonly string guiClass;

        public event EventHandler<MessageEventArgs> WndProc;

        /// <param name="parent">所属窗口，调用者都传 null</param>
        public MessageReceiver(string guiClass, object parent = null)
        {
            // Captured on the constructing thread; when that thread has no context this is null
            // and send runs the handler on the sender's own thread.
            context = SynchronizationContext.Current;
            this.guiClass = guiClass;
            Register();
        }

        /// <summary> 重新成为本类名的接收者（同类有多个界面时，显示中的那个取回消息） </summary>
        public void Register()
        {
            lock (receivers)
            {
                receivers[guiClass] = this;
            }
        }

        /// <summary>
        /// The number is turned into its decimal string, so receivers registered as 5 and "5" share
        /// one entry.
        /// </summary>
        public MessageReceiver(int guiClass, object parent = null) : this(guiClass.ToString(), parent)
        {
        }

        /// <summary> 把 cds（及 data）封送后发给 guiClass 的接收者，处理完才返回；没有接收者时丢弃 </summary>
        internal static void send(string guiClass, int msg, COPYDATASTRUCT cds, byte[] data)
        {
            MessageReceiver r;
            lock (receivers)
            {
                // Only the lookup is done under the lock; delivery below runs outside it, so a
                // handler that calls Register does not wait on a lock held by its own sender.
                if (!receivers.TryGetValue(guiClass, out r))
                {
                    return;
                }
            }
            IntPtr pData = IntPtr.Zero;
            IntPtr pCds = IntPtr.Zero;
            try
            {
                // When data is null, the cbData and lpData already in cds are marshalled
                // unchanged.
                if (data != null)
                {
                    pData = Marshal.AllocHGlobal(data.Length);
                    Marshal.Copy(data, 0, pData, data.Length);
                    cds.cbData = data.Length;
                    cds.lpData = pData;
                }
                pCds = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(COPYDATASTRUCT)));
                Marshal.StructureToPtr(cds, pCds, false);
                MessageEventArgs e = new MessageEventArgs { Message = msg, lParam = pCds };
                SendOrPostCallback deliver = _ =>
                {
                    try
                    {
                        r.WndProc?.Invoke(r, e);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog(ex, "MessageReceiver " + guiClass);
                    }
                };
                if (r.context == null)
                {
                    deliver(null);
                }
                else
                {
                    // Send blocks until the handler has finished, so the memory freed below is
                    // still valid for the whole WndProc call.
                    r.context.Send(deliver, null);
                }
            }
            finally
            {
                // Both blocks are freed even if marshalling or the handler throws; FreeHGlobal
                // ignores IntPtr.Zero, which covers the no-data case.
                Marshal.FreeHGlobal(pCds);
                Marshal.FreeHGlobal(pData);
            }
        }
    }
}
