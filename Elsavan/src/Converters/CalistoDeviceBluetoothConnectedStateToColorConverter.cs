/*
 * Turns a bound bool into one of two fixed Color values for one-way display.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Elsavan.Converters
{
    /// <summary>
    /// Bluetooth connected state to its text colour (green or red).
    /// </summary>
    public class CalistoDeviceBluetoothConnectedStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws on null or a non-bool value, so the bound property must be
            // a plain bool.
            return (bool)value ? Color.FromHex("#0F9647") : Color.FromHex("#960000");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writing back is not supported, so use only in one-way bindings.
            throw new NotSupportedException();
        }
    }
}
