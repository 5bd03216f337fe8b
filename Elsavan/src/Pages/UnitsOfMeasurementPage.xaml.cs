/*
 * Xamarin.Forms page whose content is defined entirely in its XAML.
 */
using Xamarin.Forms;

namespace Elsavan.Pages
{
    public partial class UnitsOfMeasurementPage : ContentPage
    {
        public UnitsOfMeasurementPage()
        {
            // Loads the XAML layout; named controls exist only after this.
            InitializeComponent();
        }
    }
}
