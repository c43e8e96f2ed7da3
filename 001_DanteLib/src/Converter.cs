using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace DanteLib
{
    /// <summary>
    /// The converters of the tree items' multi-bindings (see DeviceData.setMutiBinding_*).
    /// </summary>
    public static class Converter
    {
        /// <summary>
        /// True when any cell of the row or column is connected.
        /// </summary>
        public static readonly IMultiValueConverter BooleanOrConverter = new BooleanOr();

        /// <summary>
        /// Gets the center cells' selection first and the tree cell last: the item shows as
        /// selected when the mouse selects any of them.
        /// </summary>
        public static readonly IMultiValueConverter BooleanMouseSlectLogicConverter = new BooleanOr();

        private class BooleanOr : IMultiValueConverter
        {
            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                return values.Any(v => v is bool b && b);
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
