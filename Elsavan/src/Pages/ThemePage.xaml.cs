/*
 * Defines a Xamarin.Forms page whose constructor only builds its declared components.
 */
using Xamarin.Forms;

namespace Elsavan.Pages
{
    public partial class ThemePage : ContentPage
    {
        public ThemePage()
        {
            InitializeComponent();
        }
    }
}
