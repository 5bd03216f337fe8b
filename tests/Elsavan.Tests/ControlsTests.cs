/*
 * Checks two controls on their own. MaskedBehavior fits typed text to its mask, inserting the
 * dashes and dropping a trailing one. DragDropListView reorders its source before raising
 * ItemsReordered.
 */
using Elsavan.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Headless;
using Xunit;

namespace Elsavan.Tests
{
    public class ControlsTests
    {
        [Fact]
        public void LicenceKeyIsMaskedAndSavedNetworksReorderBeforeTheEvent()
        {
            HeadlessPlatform.Init();
            var entry = new Entry();
            entry.Behaviors.Add(new MaskedBehavior { Mask = "XXXXX-XXXXX-XXXXX-XXXXX-XXXXX" });
            // Twenty-nine characters against a twenty-five-character mask: the last four are
            // dropped and a dash goes in after every fifth character.
            entry.Text = "ABCDE12345FGHIJ67890KLMNOPQRS";
            Assert.Equal("ABCDE-12345-FGHIJ-67890-KLMNO", entry.Text);
            entry.Text = "ABCDE-";
            Assert.Equal("ABCDE", entry.Text);

            var items = new ObservableCollectionEx<string> { "a", "b", "c" };
            var list = new DragDropListView(ListViewCachingStrategy.RetainElement) { ItemsSource = items };
            string orderSeen = null;
            list.ItemsReordered += (s, e) => orderSeen = string.Join(",", items);
            list.MoveItem(2, 0);
            Assert.Equal("c,a,b", orderSeen);
        }
    }
}
