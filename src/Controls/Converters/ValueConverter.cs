using System;
using System.Globalization;
using System.Windows.Data;

namespace BelsaRen.Converters
{
    /// <summary>
    /// 不带转换参数的转换器基类.
    /// </summary>
    public abstract class ValueConverter : IValueConverter
    {
        public abstract object Convert(object value, Type targetType, CultureInfo culture);

        public abstract object ConvertBack(object value, Type targetType, CultureInfo culture);

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
            => Convert(value, targetType, culture);

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => ConvertBack(value, targetType, culture);
    }
}
