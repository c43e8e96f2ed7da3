/*
 * Reads and writes keys in an INI file through the Win32 private-profile functions, keeping the
 * file path it was constructed with. Construction seeds the WindowTitle and Version keys of
 * section Setting when they are absent, so readers always find a value for them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MatrixSystemEditor
{
    public class INI
    {
        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// 构造INI文件
        /// </summary>
        /// <param name="iniPath">文件路径</param>
        public INI(string iniPath)
        {
            path = iniPath;

            StringBuilder sbWindowsTitle = new StringBuilder(255);
            // The return value is the number of characters copied, so 0 means the key is missing
            // or empty; an empty value is also overwritten with the default.
            int i = GetPrivateProfileString("Setting", "WindowTitle", "", sbWindowsTitle, 255, this.path);
            if (i == 0)
                this.IniWritevalue("Setting", "WindowTitle", "Matrix System Editor");

            StringBuilder sbVersion = new StringBuilder(255);
            int j = GetPrivateProfileString("Setting", "Version", "", sbVersion, 255, this.path);
            if (j == 0)
                this.IniWritevalue("Setting", "Version", "V1.0.5");
        }

        /// <summary>
        /// 写入value值
        /// </summary>
        /// <param name="Section">标题名称</param>
        /// <param name="Key">键名</param>
        /// <param name="value">键值</param>
        public void IniWritevalue(string Section, string Key, string value)
        {
            INI.WritePrivateProfileString(Section, Key, value, this.path);
        }

        /// <summary>
        /// 读取value值
        /// </summary>
        /// <param name="Section">标题名称</param>
        /// <param name="Key">键名</param>
        /// <returns></returns>
        public string IniReadvalue(string Section, string Key)
        {
            // The buffer holds 255 characters including the terminator, so longer values come back
            // cut to 254 characters.
            StringBuilder temp = new StringBuilder(255);
            // A missing key or file yields the empty default, so callers receive "" rather than
            // null.
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();
        }
    }
}
