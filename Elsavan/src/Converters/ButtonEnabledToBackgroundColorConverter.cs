/*
 * Picks one of two fixed background colours from a boxed bool, for one-way bindings only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Elsavan.Converters
{
    /// <summary>
    /// Button enabled state to its background colour.
    /// </summary>
    public class ButtonEnabledToBackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // True takes the first hex colour and false the second; a null value fails the
            // unboxing.
            return (bool)value ? Color.FromHex("#007AFF") : Color.FromHex("#D3D3D3");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
