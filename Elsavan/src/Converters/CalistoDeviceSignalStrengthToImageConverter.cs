/*
 * Buckets an integer RSSI into one to four bars and loads the embedded SVG whose name carries that
 * bar count.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Elsavan.Converters
{
    /// <summary>
    /// Signal strength (RSSI, dBm) to a signal bars icon.
    /// </summary>
    public class CalistoDeviceSignalStrengthToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var rssi = (int)value;
            // Thresholds are inclusive: -55 gives 4, -60 gives 3, -70 gives 2, and -80 or lower
            // gives 1, so no value ever shows zero bars.
            var bars = rssi >= -55 ? 4 : rssi >= -65 ? 3 : rssi >= -75 ? 2 : 1;
            return ImageSource.FromUri(new Uri($"resource://Elsavan.Resources.wifi-signal-{bars}.svg"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
