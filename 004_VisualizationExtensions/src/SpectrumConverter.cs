/*
 * Maps a float or double level to a height that is cut down to whole steps and capped at a
 * maximum. Both numbers come from the parameter and are parsed with the current culture; values of
 * other types count as 0.
 */
using System;
using System.Windows.Data;

namespace VisualizationExtensions
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [ValueConversion(typeof(double), typeof(double))]
    public class SpectrumConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ex. 100;10
            double result = 0;
            double d = 0;

            string[] pars = ((string)parameter).Split(new char[]{';'});
            if (pars.Length == 2 && value != null)
            {
                double maxHeight = Double.Parse(pars[0]);
                double interval = Double.Parse(pars[1]);
                if (value is float) d = (float)value;
                else
                    if (value is double) d = (double)value;
                // With "100;10", 0.5 gives 52.5, cut down to 50, and 0.96 gives 100.8, cut down to
                // 100. The 1.05 factor lets levels from about 0.953 reach the cap.
                result = d * 1.05 * maxHeight;
                result = (int)(result / interval) * interval;
                if (result > maxHeight)
                    result = maxHeight;
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return 0;
        }
    }
}
