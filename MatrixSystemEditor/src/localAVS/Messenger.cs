/*
 * Dispatches byte-array messages inside the process. Handlers register under a (module, header,
 * cmd) key, and Notify calls each one in registration order on the caller's thread. A lock guards
 * the table, and Notify copies the list before calling. A handler can therefore register or
 * unregister during a notification; the change takes effect from the next Notify.
 */
using System;
using System.Collections.Generic;

namespace localAVS.ViewModels.VMSGModule
{
    /// <summary>
    /// 进程内的消息中转：按 (模块, 消息头, 命令) 三个编号登记处理者，Notify 在调用线程上依次调用它们
    /// </summary>
    public static class Messenger
    {
        private static readonly Dictionary<(int, int, int), List<Action<byte[]>>> handlers = new Dictionary<(int, int, int), List<Action<byte[]>>>();

        public static void Register(int module, int header, int cmd, Action<byte[]> handler)
        {
            var key = (module, header, cmd);
            lock (handlers)
            {
                List<Action<byte[]>> list;
                if (!handlers.TryGetValue(key, out list))
                {
                    list = new List<Action<byte[]>>();
                    handlers[key] = list;
                }
                // The same handler can be added twice, and it then runs twice per Notify.
                list.Add(handler);
            }
        }

        public static void Unregister(int module, int header, int cmd, Action<byte[]> handler)
        {
            lock (handlers)
            {
                List<Action<byte[]>> list;
                if (handlers.TryGetValue((module, header, cmd), out list))
                {
                    // Removes one occurrence; a list left empty stays in the table.
                    list.Remove(handler);
                }
            }
        }

        public static void Notify(int module, int header, int cmd, byte[] data)
        {
            List<Action<byte[]>> list;
            lock (handlers)
            {
                if (!handlers.TryGetValue((module, header, cmd), out list))
                {
                    return;
                }
                list = new List<Action<byte[]>>(list);
            }
            foreach (Action<byte[]> handler in list)
            {
                // An exception from a handler stops the remaining handlers and propagates to the
                // caller of Notify.
                handler(data);
            }
        }
    }
}
