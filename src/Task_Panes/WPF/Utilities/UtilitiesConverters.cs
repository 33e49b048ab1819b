using System;
using System.Globalization;
using System.Windows.Data;

namespace DrateTra.Task_Panes.WPF.Utilities
{
    public class SubtractValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is parsed with the invariant culture, so "12.5" works under any UI
            // culture. For example, a value of 300 with a parameter of "20" gives 280.
            if (value is double originalValue && parameter is string paramString && double.TryParse(paramString, NumberStyles.Float, CultureInfo.InvariantCulture, out double paramValue))
            {
                // Subtract the parameter value from the bound value if both are double type
                return originalValue - paramValue;
            }

            // Return original value if conversion is not possible
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter only works one way, so a two-way binding would throw here.
            throw new NotSupportedException();
        }
    }
}
