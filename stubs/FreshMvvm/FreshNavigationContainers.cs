// Stand-in for FreshMvvm's FreshNavigationContainer and FreshMasterDetailNavigationContainer:
// named containers that SwitchOutRootNavigation makes the application's main page.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public class FreshNavigationContainer : NavigationPage
    {
        public FreshNavigationContainer(Page page) : base(page)
        {
        }

        public FreshNavigationContainer(Page page, string navigationPageName) : base(page)
        {
            PageModelCoreMethods.RegisterContainer(navigationPageName, this);
        }

        public Task PopToRoot(bool animate = true)
        {
            return PopToRootAsync(animate);
        }
    }

    public class FreshMasterDetailNavigationContainer : MasterDetailPage
    {
        public FreshMasterDetailNavigationContainer(string navigationServiceName)
        {
            PageModelCoreMethods.RegisterContainer(navigationServiceName, this);
        }

        // Returns the shown detail navigation to its first page.
        public Task PopToRoot(bool animate = true)
        {
            return Detail is NavigationPage navigation ? navigation.PopToRootAsync(animate) : Task.CompletedTask;
        }
    }
}
