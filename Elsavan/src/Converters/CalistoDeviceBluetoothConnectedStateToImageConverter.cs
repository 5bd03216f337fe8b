/*
 * Chooses between two embedded SVG icons by a boxed bool and returns the chosen one as an
 * ImageSource built from a resource URI; converting back is not supported.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Elsavan.Converters
{
    /// <summary>
    /// Bluetooth connected state to its icon.
    /// </summary>
    public class CalistoDeviceBluetoothConnectedStateToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the file name differs between the two states; true picks the connected icon.
            return ImageSource.FromUri(new Uri((bool)value
                ? "resource://Elsavan.Resources.bluetooth-connected.svg"
                : "resource://Elsavan.Resources.bluetooth-disconnected.svg"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
