/*
 * Shows FreshMvvm page models as Rg.Plugins.Popup pages and pops them, passing data back. The
 * public overloads resolve the next page model from the FreshIOC container, either by generic type
 * or by System.Type. They then hand off to a private overload that resolves the matching page
 * through FreshPageModelResolver, links PreviousPageModel to the sender and pushes the page on the
 * shared PopupNavigation stack. The two-type overload instead resolves the popup page itself and
 * binds it to the page model directly. Popping hands the returned data to the previous page
 * model's ReverseInit before it removes the top popup.
 */
using System.Threading.Tasks;
using FreshMvvm;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Elsavan.Utility
{
    public static class FreshPopupExtensions
    {
        public static async Task PushPopupPageModel<T>(this FreshBasePageModel pageModel, object data = null, bool animate = true) where T : FreshBasePageModel
        {
            var nextPageModel = FreshIOC.Container.Resolve<T>();
            await PushPopupPageModel(pageModel, nextPageModel, data, animate);
        }

        /// <summary>
        /// TPopupPage chooses the page explicitly, so the resolver does not look up a page by
        /// naming convention here.
        /// </summary>
        public static async Task PushPopupPageModel<T, TPopupPage>(this FreshBasePageModel sender, object data = null, bool animate = true) where T : FreshBasePageModel where TPopupPage : PopupPage
        {
            // The resolved popup page is bound to the page model, which is initialised with data.
            var nextPageModel = FreshIOC.Container.Resolve<T>();
            var popupPage = FreshIOC.Container.Resolve<TPopupPage>();

            nextPageModel.PreviousPageModel = sender;
            FreshPageModelResolver.BindingPageModel(data, popupPage, nextPageModel);
            await PopupNavigation.Instance.PushAsync(popupPage, animate);
        }

        public static Task PushPopupPageModel(this FreshBasePageModel sender, System.Type pageModelType, bool animate = true)
        {
            // Passing null as a fourth argument selects the overload that has a data parameter, so
            // this call does not recurse into itself.
            return PushPopupPageModel(sender, pageModelType, null, animate);
        }

        public static Task PushPopupPageModel(FreshBasePageModel sender, System.Type pageModelType, object data = null, bool animate = true)
        {
            var nextPageModel = FreshIOC.Container.Resolve(pageModelType) as FreshBasePageModel;
            return PushPopupPageModel(sender, nextPageModel, data, animate);
        }

        /// <summary>
        /// The single-type overloads end here. The data goes to the resolver with the page model.
        /// If the resolved page is not a PopupPage, the method throws InvalidOperationException,
        /// and by then PreviousPageModel has already been set.
        /// </summary>
        private static async Task PushPopupPageModel(FreshBasePageModel sender, FreshBasePageModel pageModel, object data = null, bool animate = true)
        {
            var page = FreshPageModelResolver.ResolvePageModel<FreshBasePageModel>(data, pageModel);

            pageModel.PreviousPageModel = sender;
            if (page is PopupPage) 
            {
                await PopupNavigation.Instance.PushAsync((PopupPage)page, animate);
            }
            else
            {
                throw new System.InvalidOperationException("Resolved page type is not PopupPage");
            }
        }

        public static async Task PopPopupPageModel(this FreshBasePageModel pageModel, object data = null, bool animate = true)
        {
            // ReverseInit runs only when there is a previous page model and data is not null, so a
            // pop without data sends nothing back.
            if (pageModel?.PreviousPageModel != null && data != null)
            {
                pageModel.PreviousPageModel.ReverseInit(data);
            }
            // PopAsync is skipped when no popup is open.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync(animate);
            }
        }

        /// <summary>
        /// Removes every popup on the shared PopupNavigation stack, always with animation,
        /// whichever page model calls it.
        /// </summary>
        public static async Task PopAllPopups(this IPageModelCoreMethods pageModelCoreMethods)
        {
            await PopupNavigation.Instance.PopAllAsync(true);
        }
    }
}
