/*
 * Each helper returns the same view typed as T, so a chain such as label.Row(1).Column(2) still
 * yields the Label; Row, Column and ColumnSpan only set attached values that a parent Grid reads.
 */
using Xamarin.Forms;

namespace Elsavan.Controls
{
    /// <summary>
    /// Chainable helpers for views built in C#: each sets one thing and returns the view.
    /// </summary>
    public static class ViewMarkupExtensions
    {
        /// <summary>
        /// path is resolved against the view's BindingContext at the time the binding applies.
        /// </summary>
        public static T Bind<T>(this T view, BindableProperty property, string path) where T : BindableObject
        {
            view.SetBinding(property, path);
            return view;
        }

        public static T Row<T>(this T view, int row) where T : BindableObject
        {
            Grid.SetRow(view, row);
            return view;
        }

        public static T Column<T>(this T view, int column) where T : BindableObject
        {
            Grid.SetColumn(view, column);
            return view;
        }

        public static T ColumnSpan<T>(this T view, int span) where T : BindableObject
        {
            Grid.SetColumnSpan(view, span);
            return view;
        }
    }
}
