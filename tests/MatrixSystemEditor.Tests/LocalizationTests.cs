/*
 * Checks that the three localization managers return English or Chinese strings as the language
 * changes. It also checks that an unknown key comes back unchanged, and that the Chinese resource
 * table has exactly the English table's keys.
 */
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Resources;
using Lib.Controls;
using MatrixSystemEditor.Language;
using WPFLocalization;
using Xunit;

namespace MatrixSystemEditor.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void GetString_FollowsTheLanguage_InAllThreeManagers()
        {
            // UICulture is static. It is saved here and restored in finally so the culture change
            // does not reach other tests.
            CultureInfo saved = LocalizationManager.UICulture;
            try
            {
                LocalizationXamlManager.Language = "en-US";
                Assert.Equal("Saved successfully", LocalizationXamlManager.GetString("SaveDuccessfullyName"));
                Assert.Equal("Warning", LocalizationManager.ResourceManager.GetString("Warning"));
                Assert.Equal("Please connect the device first!", LocalizationXamManager.GetString("ConnectRemoteName"));
                // The lowercase key "warningName" and the resource "Warning" resolve to the same
                // text.
                Assert.Equal("Warning", LocalizationXamlManager.GetString("warningName")); // DSPPage's spelling

                // FirstWindow sets zh-US, DspWindow zh-CN: both get the Chinese table.
                LocalizationXamlManager.Language = "zh-US";
                Assert.Equal("保存成功", LocalizationXamlManager.GetString("SaveDuccessfullyName"));
                LocalizationManager.UICulture = new CultureInfo("zh-CN");
                Assert.Equal("警告", LocalizationManager.ResourceManager.GetString("Warning"));
                Assert.Equal("请先连接设备!", LocalizationXamManager.GetString("ConnectRemoteName"));
            }
            finally
            {
                LocalizationManager.UICulture = saved;
            }
        }

        [Fact]
        public void MissingKey_GivesTheKeyItself_NeverNull()
        {
            // Callers format the text (string.Format(GetString("VerWarnName"), ...)) or send it as a device name.
            Assert.Equal("NoSuchKey", LocalizationXamlManager.GetString("NoSuchKey"));
        }

        [Fact]
        public void ChineseTable_HasEveryKeyOfTheEnglishTable()
        {
            ResourceManager rm = LocalizationManager.ResourceManager;
            // tryParents is false, so each set holds only that culture's own entries, and the
            // invariant set is the English table. Sorting removes any order difference, and Equal
            // fails on a key missing from either side.
            var english = rm.GetResourceSet(CultureInfo.InvariantCulture, true, false).Cast<DictionaryEntry>().Select(e => (string)e.Key).OrderBy(k => k);
            var chinese = rm.GetResourceSet(new CultureInfo("zh"), true, false).Cast<DictionaryEntry>().Select(e => (string)e.Key).OrderBy(k => k);
            Assert.Equal(english, chinese);
        }
    }
}
