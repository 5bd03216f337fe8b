using Essential;
using Elsavan.Infrastructure.Json;
using Elsavan.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elsavan.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectedModulePage : ContentPage
    {
       
    }
}
