using System.Windows.Input;
using Xamarin.Forms;

namespace Elsavan.Controls
{
    /// <summary>
    /// Web view in which back first goes back in the web history and, at its start, runs
    /// BackNavigationCommand.
    /// </summary>
    public class BackNavigationWebView : WebView
    {
        public static readonly BindableProperty BackNavigationCommandProperty =
            BindableProperty.Create(nameof(BackNavigationCommand), typeof(ICommand), typeof(BackNavigationWebView), null);

        public ICommand BackNavigationCommand
        {
            get => (ICommand)GetValue(BackNavigationCommandProperty);
            set => SetValue(BackNavigationCommandProperty, value);
        }

        /// <summary>
        /// Called by the platform when back is pressed on the web view.
        /// </summary>
        public void NavigateBack()
        {
            if (CanGoBack)
            {
                GoBack();
            }
            else
            {
                BackNavigationCommand?.Execute(null);
            }
        }
    }
}
