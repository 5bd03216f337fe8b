/*
 * Turns a boxed WiFiSecurity into a bool for one-way bindings: every security type except Open
 * counts as secured.
 */
using System;
using System.Globalization;
using Elsavan.Core.Models.Bluetooth.WiFi;
using Xamarin.Forms;

namespace Elsavan.Converters
{
    /// <summary>
    /// True for a secured network (shows the lock).
    /// </summary>
    public class AccessPointSecurityTypeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-enum value makes this unboxing throw, so the bound source must always
            // be a WiFiSecurity.
            return (WiFiSecurity)value != WiFiSecurity.Open;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
