using Elsavan.Core;
using System.Threading.Tasks;
using Polly;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Elsavan.Utility;
using Elsavan.Interfaces;

namespace Elsavan.PageModels
{
    /// <summary>
    /// Popup page model of CommunicationPage; its view binds to Caller, the page model that
    /// pushed the popup (passed as init data) and drives it.
    /// </summary>
    public class CommunicationPageModel : BasePageModel
    {
        public CommunicationPageModel()
        {
            
        }

        public IMercuryCommunicationPage Caller { get; private set; }

        /// <summary>
        /// Runs before the page's BindingContext is set, so the view's binding to Caller sees it.
        /// </summary>
        public override void Init(object initData)
        {
            Caller = initData as IMercuryCommunicationPage;
            base.Init(initData);
        }

        /// <summary>
        /// Lifecycle hook with no work at present.
        /// </summary>
        public void Appearing()
        {
        }

        /// <summary>
        /// No await inside, so the returned task is already complete.
        /// </summary>
        public async Task Disappearing()
        {
        }
    }

}
