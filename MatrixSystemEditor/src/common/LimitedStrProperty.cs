using System.Windows.Controls;
using MatrixSystemEditor.PageLeveII;

namespace MatrixSystemEditor.common
{
    /// <summary>
    /// Puts a name on a button, cut to DSPPage.Limit_Len characters.
    /// </summary>
    public static class LimitedStrProperty
    {
        public static void SetStringContent(ContentControl target, string str)
        {
            target.Content = str.Length > DSPPage.Limit_Len ? str.Substring(0, DSPPage.Limit_Len) : str;
        }
    }
}
