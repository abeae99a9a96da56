/*
 * Turns a number into true when it exceeds a threshold given as the converter parameter, which
 * defaults to 1. Float, double and int values are read, and a null value gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VisualizationExtensions
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [ValueConversion(typeof(double), typeof(Boolean))]
    public class IsGreaterThanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;

            // Without a parameter, value 2 is compared against 1 and gives true. Parameter "2.5",
            // parsed with the invariant culture, makes it false.
            double comparison = 1;
            if (parameter != null)
                comparison = Double.Parse((string)parameter, CultureInfo.InvariantCulture);

            double d = 0;
            if (value is float)
                d = (float)value;
            else if (value is double)
                d = (double)value;
            else
                d = (int)value;
            return d > comparison;
         }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0.0;
        }
    }

}
