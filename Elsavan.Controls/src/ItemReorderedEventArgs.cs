using System;

namespace Elsavan.Controls
{
    /// <summary>
    /// The item a DragDropListView moved, with its old and new positions.
    /// </summary>
    public class ItemReorderedEventArgs : EventArgs
    {
        public ItemReorderedEventArgs(object item, int oldIndex, int newIndex)
        {
            Item = item;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public object Item { get; }
        public int OldIndex { get; }
        public int NewIndex { get; }
    }
}
