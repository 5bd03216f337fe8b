/*
 * Builds an alert popup whose private constructor lays out the title, the message and the accept
 * button. The public constructors chain to it and then either append a cancel button or set
 * whether tapping the background closes the popup. Every button awaits closing the top popup
 * before it runs its action.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Elsavan.Controls.Popups
{
    /// <summary>
    /// Alert popup with a title, a message and one or two buttons; a button closes the popup and
    /// then runs its action.
    /// </summary>
    public class ModalAlertPage : PopupPage
    {
        /// <summary>
        /// Kept as a field so a chained constructor can append the cancel button after the private
        /// constructor has built the layout.
        /// </summary>
        private readonly StackLayout _layout;

        public ModalAlertPage(string title, string message, string acceptText, Action acceptAction, string cancelText, Action cancelAction = null)
            : this(title, message, acceptText, acceptAction)
        {
            _layout.Children.Add(CreateButton(cancelText, cancelAction));
        }

        public ModalAlertPage(string title, string message, string acceptText, Action acceptAction, bool closeWhenBackgroundIsClicked)
            : this(title, message, acceptText, acceptAction)
        {
            CloseWhenBackgroundIsClicked = closeWhenBackgroundIsClicked;
        }

        private ModalAlertPage(string title, string message, string acceptText, Action acceptAction)
        {
            _layout = new StackLayout
            {
                BackgroundColor = Color.Black,
                Padding = 20,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label { Text = title, TextColor = Color.White, FontSize = 20 },
                    new Label { Text = message, TextColor = Color.White },
                    CreateButton(acceptText, acceptAction)
                }
            };
            Content = _layout;
        }

        private static Button CreateButton(string text, Action action)
        {
            return new Button
            {
                Text = text,
                Command = new Command(async () =>
                {
                    await PopupNavigation.Instance.PopAsync();
                    // A null action is allowed: the button then only closes the popup, as happens
                    // with the default cancelAction.
                    action?.Invoke();
                })
            };
        }
    }
}
