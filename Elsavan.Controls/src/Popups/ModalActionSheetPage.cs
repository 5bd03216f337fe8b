/*
 * Builds a popup page that lists the title, then the optional destructive choice, then every
 * option in array order, with the cancel choice last. Each button first awaits closing the top
 * popup and only then raises CompletionEvent with its own text, so handlers run after the sheet is
 * already gone.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Elsavan.Controls.Popups
{
    /// <summary>
    /// Action sheet popup: a title and one button per option plus cancel. Choosing a button
    /// closes the popup and raises CompletionEvent with the button's text.
    /// </summary>
    public class ModalActionSheetPage : PopupPage
    {
        public event EventHandler<CompletionEventArgs> CompletionEvent;

        public ModalActionSheetPage(string title, string[] options, string cancelText, string destructionText = null)
        {
            var layout = new StackLayout
            {
                BackgroundColor = Color.Black,
                Padding = 20,
                VerticalOptions = LayoutOptions.Center,
                Children = { new Label { Text = title, TextColor = Color.White, FontSize = 20 } }
            };

            // A null destructionText adds no extra button. An empty options array leaves only the
            // title and the cancel button, while a null array makes the loop throw.
            if (destructionText != null)
            {
                layout.Children.Add(CreateButton(destructionText));
            }
            foreach (var option in options)
            {
                layout.Children.Add(CreateButton(option));
            }
            layout.Children.Add(CreateButton(cancelText));

            Content = layout;
        }

        private Button CreateButton(string text)
        {
            return new Button
            {
                Text = text,
                Command = new Command(async () =>
                {
                    await PopupNavigation.Instance.PopAsync();
                    // Cancel raises the event too, so handlers must compare SelectedOption with
                    // cancelText to tell a cancel from a real choice.
                    CompletionEvent?.Invoke(this, new CompletionEventArgs(text));
                })
            };
        }

        public class CompletionEventArgs : EventArgs
        {
            public CompletionEventArgs(string selectedOption)
            {
                SelectedOption = selectedOption;
            }

            public string SelectedOption { get; }
        }
    }
}
