// Stand-in for FFImageLoading.Svg.Forms (the SVG image view the XAML uses): a plain CachedImage.
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
    }
}
