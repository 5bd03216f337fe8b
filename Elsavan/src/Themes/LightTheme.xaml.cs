/*
 * Ties a resource dictionary to its XAML markup for the light theme.
 */
using Xamarin.Forms;

namespace Elsavan.Themes
{
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            // Fills this dictionary with the resources declared in the paired XAML.
            InitializeComponent();
        }
    }
}
