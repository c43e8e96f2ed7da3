// Stand-in for Lierda.WPFHelper's LierdaCracker: Cracker(n) trims this process's working set every n seconds.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Lierda.WPFHelper
{
    public class LierdaCracker
    {
        private Timer timer;

        /// <summary>
        /// Starts trimming this process's memory every <paramref name="sleepSpan"/> seconds.
        /// </summary>
        public void Cracker(int sleepSpan = 30)
        {
            timer?.Dispose();
            timer = new Timer(_ => Trim(), null, TimeSpan.Zero, TimeSpan.FromSeconds(sleepSpan));
        }

        private static void Trim()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            if (OperatingSystem.IsWindows())
                SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, (IntPtr)(-1), (IntPtr)(-1));
        }

        [DllImport("kernel32.dll")]
        private static extern bool SetProcessWorkingSetSize(IntPtr process, IntPtr minimumWorkingSetSize, IntPtr maximumWorkingSetSize);
    }
}
