using Xamarin.Forms;

namespace Elsavan.Controls
{
    /// <summary>
    /// Row cell of a DragDropListView, the part that is dragged.
    /// </summary>
    public class DragDropViewCell : ViewCell
    {
    }
}
