using System;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace WPFLocalization
{
    /// <summary>
    /// 界面语言管理：UICulture 切换语言，ResourceManager 取字符串表
    /// </summary>
    public static class LocalizationManager
    {
        /// <summary>
        /// UICulture 改变后通知已绑定的界面文字刷新
        /// </summary>
        public static event EventHandler UICultureChanged;

        public static CultureInfo UICulture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            set
            {
                // The language is the whole program's: threads that receive from the devices read it too.
                CultureInfo.DefaultThreadCurrentUICulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                UICultureChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        public static ResourceManager ResourceManager
        {
            get { return Properties.Resources.ResourceManager; }
        }
    }
}
