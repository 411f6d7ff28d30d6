/*
 * Multi-binding converter that multiplies every bound value that is a double and ignores the rest;
 * with no doubles it returns 1.0, so 200.0 and 0.5 give 100.0. It works one way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Controls;

namespace PrivaZo.Classes
{
    public class MultiplyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double result = 1.0;
            for (int i = 0; i < values.Length; i++)
                if (values[i] is double)
                    result *= (double)values[i];

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new Exception("Not implemented");
        }
    }
}
