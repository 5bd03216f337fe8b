// Stand-in for FreshMvvm's FreshBasePageModel (the FreshMvvm package is not served here).
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FreshMvvm
{
    /// <summary>
    /// Raises property changes and, once WirePage binds a page, relays that page's Appearing and
    /// Disappearing events to the overridable hooks.
    /// </summary>
    public class FreshBasePageModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IPageModelCoreMethods CoreMethods { get; set; }

        public FreshBasePageModel PreviousPageModel { get; set; }

        public Page CurrentPage { get; set; }

        public virtual void Init(object initData)
        {
        }

        public virtual void ReverseInit(object returnedData)
        {
        }

        protected virtual void ViewIsAppearing(object sender, EventArgs e)
        {
        }

        protected virtual void ViewIsDisappearing(object sender, EventArgs e)
        {
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        internal void WirePage(Page page)
        {
            CurrentPage = page;
            page.Appearing += (sender, e) => ViewIsAppearing(sender, e);
            page.Disappearing += (sender, e) => ViewIsDisappearing(sender, e);
        }
    }
}
