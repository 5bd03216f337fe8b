using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Elsavan.Controls.Popups
{
    /// <summary>
    /// Busy spinner shown over the page until the caller pops it.
    /// </summary>
    public class ModalActivityIndicator : PopupPage
    {
        public ModalActivityIndicator()
        {
            CloseWhenBackgroundIsClicked = false;
            Content = new ActivityIndicator
            {
                IsRunning = true,
                Color = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
        }
    }
}
