/*
 * Turns a bool binding value into a Visibility or a double opacity. A string parameter equal to
 * "inverse", compared without regard to case, swaps the two outcomes.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace Caldevan.Controls.Converters {
    public class VisibilityConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            bool inverse = (parameter is string && parameter.ToString().Equals("inverse", StringComparison.OrdinalIgnoreCase));
            // A null value or a non-bool value is treated like false.
            if(value != null && value is bool && (bool)value) {
                if(targetType == typeof(Visibility))
                    return inverse ? Visibility.Collapsed : Visibility.Visible;
                if(targetType == typeof(double))
                    return inverse ? 0d : 1d;
            }
            if(targetType == typeof(Visibility))
                return inverse ? Visibility.Visible : Visibility.Collapsed;
            if(targetType == typeof(double))
                return inverse ? 1d : 0d;
            // Target types other than Visibility and double get null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // The converter works one way only; a two-way binding that writes back will throw
            // here.
            throw new NotImplementedException();
        }
    }
}
