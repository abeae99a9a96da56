/*
 * Turns a double into a value measured from a baseline. The parameter gives base value, base
 * origin and scaling, separated by spaces and parsed with the invariant culture. Results below
 * zero are clamped to zero.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace VisualizationExtensions
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [ValueConversion(typeof(double), typeof(double))]
    public class GrowConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string[] pars = ((string)parameter).Split(' ');
            try
            {
                double base_value = Double.Parse(pars[0], CultureInfo.InvariantCulture);
                double base_origin = Double.Parse(pars[1], CultureInfo.InvariantCulture);
                double scaling = Double.Parse(pars[2], CultureInfo.InvariantCulture);
                double new_value = (double)value;

                // With parameter "10 5 2", value 13 gives 5 + 3 * 2 = 11, and value 7 gives -1,
                // which is clamped to 0.
                double excess_value = new_value - base_value;
                double result = base_origin + excess_value * scaling;
                if (result < 0)
                    result = 0;

                return result;
            }
            catch (Exception)
            {
                // A parameter part that does not parse, or fewer than three parts, ends here and
                // returns the input unchanged.
                return (double)value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return int.Parse((string)parameter) / (double)value;
        }
    }
}
