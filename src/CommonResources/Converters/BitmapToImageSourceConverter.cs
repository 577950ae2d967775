/*
 * Binds a GDI+ bitmap to a WPF image through UiExtension.ToImageSource.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Data;
using CalibrationUtilityTool.CommonResources.Extensions;

namespace CalibrationUtilityTool.CommonResources.Converters
{
    public class BitmapToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            (value as Bitmap)?.ToImageSource();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
