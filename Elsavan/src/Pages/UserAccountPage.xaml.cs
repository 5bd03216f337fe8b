/*
 * Xamarin.Forms page whose only behaviour is loading its compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elsavan.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserAccountPage : ContentPage
    {
        public UserAccountPage()
        {
            // Must run before any named XAML element is used.
            InitializeComponent();
        }
    }
}
