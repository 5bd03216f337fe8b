using Xamarin.Forms;

namespace Elsavan.Controls
{
    /// <summary>
    /// Logo image of the communication view.
    /// </summary>
    public class AnimatedOpacityImage : Image
    {
    }
}
