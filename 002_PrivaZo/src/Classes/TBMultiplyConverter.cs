/*
 * Multiplies a double binding value by the factor given as the converter parameter. It works in
 * one direction only, since ConvertBack does nothing.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

using System.Windows.Controls;

namespace PrivaZo.Classes
{
    public class TBMultiplyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter is parsed with invariant culture, so "0.5" turns 200 into 100. A value
            // that is not a double, or a parameter that cannot be parsed, returns DoNothing and
            // leaves the target unchanged.
            if (value is double d && parameter != null && double.TryParse(parameter.ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out double d2))
            {
                return d * d2;
            }
            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}
