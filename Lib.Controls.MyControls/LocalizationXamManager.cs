/*
 * GetString falls back to the key only when the lookup returns null. An empty string stored in the
 * table is returned as is.
 */
namespace Lib.Controls
{
    /// <summary>
    /// 按当前界面语言取字符串表中的文字；表中没有的键原样返回键名
    /// </summary>
    public static class LocalizationXamManager
    {
        public static string GetString(string key)
        {
            return WPFLocalization.LocalizationManager.ResourceManager.GetString(key) ?? key;
        }
    }
}
