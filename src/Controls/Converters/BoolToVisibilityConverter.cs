using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BelsaRen.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : ValueConverter
    {
        #region Properties

        /// <summary>
        /// 反向转换(True-Hidden).
        /// </summary>
        public bool IsReversed { get; set; }

        /// <summary>
        /// False时对象不可见.
        /// </summary>
        public bool UseHidden { get; set; }

        #endregion

        /// <summary>
        /// The default constructor. 
        /// </summary>
        public BoolToVisibilityConverter()
        {
        }

        /// <summary>
        /// 构造函数.
        /// </summary>
        /// <param name="isReversed">反向转换(True-Hidden).</param>
        /// <param name="useHidden">False时对象不可见.</param>
        public BoolToVisibilityConverter(bool isReversed, bool useHidden)
        {
            IsReversed = isReversed;
            UseHidden = useHidden;
        }

        #region Overrides

        /// <summary>
        /// 转换成可见属性.
        /// </summary>
        /// <param name="value">被转换的参数.</param>
        /// <param name="targetType">目标类型.</param>
        /// <param name="culture">当前语言环境.</param>
        /// <returns>转换后的结果.</returns>
        public override object Convert(object value,
            Type targetType,
            CultureInfo culture)
        {
            if (value is bool)
            {
                var b = (bool)value;
                if (IsReversed) b = !b;

                if (b) return Visibility.Visible;
            }

            return UseHidden ? Visibility.Hidden : Visibility.Collapsed;
        }

        /// <summary>
        /// 反转换.
        /// </summary>
        /// <param name="value">被转换的参数.</param>
        /// <param name="targetType">目标类型.</param>
        /// <param name="culture">当前语言环境.</param>
        /// <returns>The converted value. If the method returns null, the valid null value is used.</returns>
        public override object ConvertBack(object value,
            Type targetType,
            CultureInfo culture)
        {
            if (value is Visibility)
            {
                var visible = (Visibility)value;
                var b = visible == Visibility.Visible;

                if (IsReversed) b = !b;

                return b;
            }
            return false;
        }
        #endregion
    }
}
