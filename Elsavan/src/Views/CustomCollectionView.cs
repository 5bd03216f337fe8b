/*
 * CollectionView subclass with no added members, usable wherever a CollectionView is expected.
 */
using Xamarin.Forms;

namespace Elsavan.Views
{
    public class CustomCollectionView : CollectionView
    {
        public CustomCollectionView()
        {

        }
    }
}
