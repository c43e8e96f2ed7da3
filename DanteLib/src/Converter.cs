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
        /// Gets the center cells' selection first and the tree cell last. The mouse selects a whole
        /// row and column, so the item shows as selected when all its center cells are, or when
        /// its tree cell is.
        /// </summary>
        public static readonly IMultiValueConverter BooleanMouseSlectLogicConverter = new MouseSelectLogic();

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

        private class MouseSelectLogic : BooleanOr, IMultiValueConverter
        {
            public new object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                bool treeCell = values.Length > 0 && values[values.Length - 1] is bool t && t;
                return treeCell || (values.Length > 1 && values.Take(values.Length - 1).All(v => v is bool b && b));
            }
        }
    }
}
