/*
 * Shows a percentage as a bar: setting SmoothValue through the bindable property pushes it into
 * the private ProgressBar, which is the view's whole content.
 */
using Xamarin.Forms;

namespace Elsavan.Controls
{
    /// <summary>
    /// Progress ring around the communication logo; SmoothValue is the progress in percent.
    /// </summary>
    public class CircularProgressControlNew : ContentView
    {
        public static readonly BindableProperty SmoothValueProperty =
            BindableProperty.Create(nameof(SmoothValue), typeof(double), typeof(CircularProgressControlNew), 0d,
                propertyChanged: (b, o, n) => ((CircularProgressControlNew)b)._ring.Progress = (double)n / 100);

        private readonly ProgressBar _ring = new ProgressBar();

        public CircularProgressControlNew()
        {
            Content = _ring;
        }

        public double SmoothValue
        {
            get => (double)GetValue(SmoothValueProperty);
            set => SetValue(SmoothValueProperty, value);
        }
    }
}
