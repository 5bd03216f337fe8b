/*
 * Wraps a single Button so that Text and Command set on this view reach that button, including
 * values bound from a page. The button is built once in the constructor and keeps no state of its
 * own.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Elsavan.Controls
{
    /// <summary>
    /// Padded content view holding one button that shows Text and runs Command.
    /// </summary>
    public class ContentViewButton : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ContentViewButton), null);

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ContentViewButton), null);

        public ContentViewButton()
        {
            var button = new Button();
            // Binding with this view as source makes later changes to Text or Command flow into
            // the button, not just the values present at construction.
            button.SetBinding(Button.TextProperty, new Binding(nameof(Text), source: this));
            button.SetBinding(Button.CommandProperty, new Binding(nameof(Command), source: this));
            Content = button;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
