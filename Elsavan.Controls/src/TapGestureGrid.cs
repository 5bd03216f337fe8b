/*
 * A Grid with one tap recognizer whose command is bound to this grid's Command, so a tap runs
 * whatever Command holds at that moment. A null Command makes the tap do nothing.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace Elsavan.Controls
{
    /// <summary>
    /// Grid that runs its Command when tapped anywhere.
    /// </summary>
    public class TapGestureGrid : Grid
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureGrid), null);

        public TapGestureGrid()
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
            GestureRecognizers.Add(tap);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }
    }
}
