// Stand-in for FreshMvvm's FreshPageModelResolver: finds the page of a page model by name
// (Elsavan.PageModels.XPageModel -> Elsavan.Pages.XPage, in the page model's assembly) and binds them,
// or binds a page the caller already has.
using System;
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class FreshPageModelResolver
    {
        public static Page ResolvePageModel<T>() where T : FreshBasePageModel
        {
            return ResolvePageModel<T>(null);
        }

        public static Page ResolvePageModel<T>(object initData) where T : FreshBasePageModel
        {
            return ResolvePageModel(initData, (T)FreshIOC.Container.Resolve(typeof(T)));
        }

        public static Page ResolvePageModel<T>(object data, T pageModel) where T : FreshBasePageModel
        {
            var modelType = pageModel.GetType();
            var pageName = modelType.FullName.Replace("PageModel", "Page");
            var pageType = modelType.Assembly.GetType(pageName)
                ?? throw new InvalidOperationException("No page " + pageName + " for " + modelType.FullName);
            return BindingPageModel(data, (Page)FreshIOC.Container.Resolve(pageType), pageModel);
        }

        public static Page BindingPageModel(object data, Page page, FreshBasePageModel pageModel)
        {
            pageModel.WirePage(page);
            pageModel.CoreMethods = new PageModelCoreMethods(page, pageModel);
            pageModel.Init(data);
            page.BindingContext = pageModel;
            return page;
        }
    }
}
