/*
 * Maps a boxed bool to white text when true and a fixed grey when false, one way only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Elsavan.Converters
{
    /// <summary>
    /// Button enabled state to its text colour.
    /// </summary>
    public class ButtonEnabledToTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null fails the unboxing, so the bound property must always yield a bool.
            return (bool)value ? Color.White : Color.FromHex("#909090");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
