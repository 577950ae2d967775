// Converters for the views: a negated bool, and a selection binding that never writes null back.
using System;
using System.Globalization;
using System.Windows.Data;

namespace CalibrationUtilityTool.Views
{
    public class NotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    public class SkipNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => value ?? Binding.DoNothing;
    }
}
