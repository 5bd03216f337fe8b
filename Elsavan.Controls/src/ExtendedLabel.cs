using Xamarin.Forms;

namespace Elsavan.Controls
{
    /// <summary>
    /// Label carrying the font file name set by the app styles and the line count its text is
    /// fitted to.
    /// </summary>
    public class ExtendedLabel : Label
    {
        public static readonly BindableProperty FontNameProperty =
            BindableProperty.Create(nameof(FontName), typeof(string), typeof(ExtendedLabel), null);

        public static readonly BindableProperty ResizeTextMaxLinesProperty =
            BindableProperty.Create(nameof(ResizeTextMaxLines), typeof(int), typeof(ExtendedLabel), 0,
                propertyChanged: (b, o, n) => ((Label)b).MaxLines = (int)n);

        public string FontName
        {
            get => (string)GetValue(FontNameProperty);
            set => SetValue(FontNameProperty, value);
        }

        public int ResizeTextMaxLines
        {
            get => (int)GetValue(ResizeTextMaxLinesProperty);
            set => SetValue(ResizeTextMaxLinesProperty, value);
        }
    }
}
