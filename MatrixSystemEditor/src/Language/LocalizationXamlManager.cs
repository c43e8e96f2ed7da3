/*
 * Sets the interface language through WPFLocalization's culture and reads interface strings by
 * delegating each key to Lib.Controls' manager.
 */
using System.Globalization;

namespace MatrixSystemEditor.Language
{
    /// <summary>
    /// 程序的界面文字：与 Lib.Controls.LocalizationXamManager 共用 WPFLocalization 的字符串表
    /// </summary>
    public static class LocalizationXamlManager
    {
        /// <summary>
        /// 语言标签，如 "en-US"、"zh-US"
        /// </summary>
        public static string Language
        {
            // This also becomes every later thread's default and raises UICultureChanged.
            set { WPFLocalization.LocalizationManager.UICulture = new CultureInfo(value); }
        }

        public static string GetString(string key)
        {
            return Lib.Controls.LocalizationXamManager.GetString(key);
        }
    }
}
