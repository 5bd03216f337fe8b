// Stand-in for FFImageLoading.Forms (the caching image view the XAML uses): a plain Image.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public bool DownsampleToViewSize
        {
            get => (bool)GetValue(DownsampleToViewSizeProperty);
            set => SetValue(DownsampleToViewSizeProperty, value);
        }
    }
}
