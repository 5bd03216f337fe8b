// Stand-in for FreshMvvm's IPageModelCoreMethods and its implementation: alerts and navigation
// of page models, acting on the page the page model is bound to.
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IPageModelCoreMethods
    {
        Task DisplayAlert(string title, string message, string cancel);
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
        Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel;
        Task PopPageModel(bool modal = false, bool animate = true);
        Task PopPageModel(object data, bool modal = false, bool animate = true);
        Task PopToRoot(bool animate = true);
        void SwitchOutRootNavigation(string navigationServiceName);
    }

    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        // Named navigation containers, filled by their constructors; the latest one of a name wins.
        internal static readonly Dictionary<string, Page> NavigationContainers = new Dictionary<string, Page>();

        private readonly Page _page;
        private readonly FreshBasePageModel _pageModel;
        private NavigationPage _container;

        public PageModelCoreMethods(Page page, FreshBasePageModel pageModel)
        {
            _page = page;
            _pageModel = pageModel;
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return _page.DisplayAlert(title, message, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return _page.DisplayAlert(title, message, accept, cancel);
        }

        public async Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            // Pushes directly on the bound page's Navigation, whereas FreshMvvm routes pushes
            // through the page model's registered navigation service.
            var page = FreshPageModelResolver.ResolvePageModel<T>(data);
            ((FreshBasePageModel)page.BindingContext).PreviousPageModel = _pageModel;
            if (modal)
                await _page.Navigation.PushModalAsync(page, animate);
            else
                await _page.Navigation.PushAsync(page, animate);
        }

        // A page model pops from the navigation container it is in, also after its own page is gone.
        public async Task PopPageModel(bool modal = false, bool animate = true)
        {
            if (modal)
                await _page.Navigation.PopModalAsync(animate);
            else
                await ((_container = _page.Parent as NavigationPage ?? _container)?.Navigation ?? _page.Navigation).PopAsync(animate);
        }

        public async Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            await PopPageModel(modal, animate);
            _pageModel.PreviousPageModel?.ReverseInit(data);
        }

        public Task PopToRoot(bool animate = true)
        {
            return _page.Navigation.PopToRootAsync(animate);
        }

        public void SwitchOutRootNavigation(string navigationServiceName)
        {
            Page container;
            lock (NavigationContainers)
                container = NavigationContainers[navigationServiceName];
            Application.Current.MainPage = container;
        }

        internal static void RegisterContainer(string name, Page container)
        {
            lock (NavigationContainers)
                NavigationContainers[name] = container;
        }
    }
}
