using System.Collections.ObjectModel;

namespace Elsavan.Controls
{
    /// <summary>
    /// Observable collection used as the ItemsSource of a DragDropListView.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
    }
}
