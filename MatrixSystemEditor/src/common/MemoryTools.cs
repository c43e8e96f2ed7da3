/*
 * Runs a memory-file load action once right away, then reruns it from a 20-second timer for at
 * most two more ticks; Stop resets the counter and disables the timer.
 */
using System;
using System.Timers;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// 用于判断加载Memory文件出现的问题
    /// </summary>
    public static class MemoryTools
    {
        static Timer timer;
        static Action _action;
        static int AckIndex;

        static MemoryTools()
        {
            timer = new Timer(20000);
            timer.Elapsed += (sender, args) =>
            {
                AckIndex++;
                // After AddAction resets AckIndex to 0, ticks one and two rerun the action; tick
                // three reaches 3 and drops it, so each call gives one immediate run plus two
                // retries.
                if (AckIndex > 2)
                {
                    _action = null;
                }
                if (_action != null)
                {
                    _action();
                }
            };
        }

        public static void AddAction(Action actiobn)
        {
            actiobn();
            timer.Close();
            timer.Enabled = false;
            AckIndex = 0;
            _action = actiobn;
            timer.Start();
        }

        public static void Stop()
        {
            AckIndex = 0;
            timer.Close();
            timer.Enabled = false;
        }
    }
}
