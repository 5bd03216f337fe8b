using System;
using System.Collections;
using Xamarin.Forms;

namespace Elsavan.Controls
{
    /// <summary>
    /// List whose rows can be dragged to a new place; the item is moved inside ItemsSource and
    /// ItemsReordered is raised afterwards.
    /// </summary>
    public class DragDropListView : ListView
    {
        public event EventHandler<ItemReorderedEventArgs> ItemsReordered;

        public DragDropListView()
        {
        }

        public DragDropListView([Parameter("CachingStrategy")] ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
        }

        /// <summary>
        /// Drops the item at oldIndex at newIndex, as a finished drag does.
        /// </summary>
        public void MoveItem(int oldIndex, int newIndex)
        {
            var items = (IList)ItemsSource;
            var item = items[oldIndex];
            items.RemoveAt(oldIndex);
            items.Insert(newIndex, item);

            ItemsReordered?.Invoke(this, new ItemReorderedEventArgs(item, oldIndex, newIndex));
        }
    }
}
